// Stands in for Syncfusion Blazor (part Syncfusion.Blazor.Popups): SfDialog with its templates, buttons and events.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;

namespace Syncfusion.Blazor.Popups;

/// <summary>A dialog shown while Visible (@bind-Visible); the close icon and Escape close it.</summary>
public class SfDialog : ComponentBase
{
    private bool _open;

    [Inject] private ISyncfusionStringLocalizer Localizer { get; set; } = default!;

    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    [Parameter] public string? Header { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public bool IsModal { get; set; }
    [Parameter] public bool ShowCloseIcon { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    internal EventCallback<CloseEventArgs> Closed { get; set; }

    protected override async Task OnParametersSetAsync()
    {
        bool wasOpen = _open;
        _open = Visible;
        if (wasOpen && !_open) await Closed.InvokeAsync(new CloseEventArgs());
    }

    private async Task HideAsync()
    {
        _open = false;
        await VisibleChanged.InvokeAsync(false);
        await Closed.InvokeAsync(new CloseEventArgs());
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!_open) return;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", IsModal ? "e-dlg-container e-dlg-modal" : "e-dlg-container");
        builder.AddAttribute(2, "style", "position:fixed;inset:0;z-index:1000;display:grid;place-items:center"
            + (IsModal ? ";background:rgba(0,0,0,.4)" : ";pointer-events:none"));
        builder.OpenElement(3, "dialog");
        builder.AddAttribute(4, "open", true);
        builder.AddAttribute(5, "class", $"e-dialog {CssClass}".Trim());
        builder.AddAttribute(6, "aria-modal", IsModal ? "true" : null);
        builder.AddAttribute(7, "aria-label", Header);
        builder.AddAttribute(8, "style", $"position:static;pointer-events:auto;max-width:94vw;max-height:90vh;overflow:auto;width:{Width}");
        // Escape always closes the dialog here; Syncfusion's SfDialog has a CloseOnEscape
        // parameter to turn this off, and this stub lacks it.
        builder.AddAttribute(9, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this,
            e => e.Key == "Escape" ? HideAsync() : Task.CompletedTask));
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "e-dlg-header-content");
        builder.OpenElement(12, "h2");
        builder.AddAttribute(13, "class", "e-dlg-header");
        builder.AddContent(14, Header);
        builder.CloseElement();
        if (ShowCloseIcon)
        {
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "class", "e-dlg-closeicon-btn");
            builder.AddAttribute(18, "title", Localizer.GetText("Dialog_Close"));
            builder.AddAttribute(19, "aria-label", Localizer.GetText("Dialog_Close"));
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideAsync));
            builder.AddContent(21, "×");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenComponent<CascadingValue<SfDialog>>(22);
        builder.AddComponentParameter(23, "Value", this);
        builder.AddComponentParameter(24, "IsFixed", true);
        builder.AddComponentParameter(25, "ChildContent", ChildContent);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }
}

/// <summary>The dialog's body.</summary>
public class DialogTemplates : ComponentBase
{
    [Parameter] public RenderFragment? Content { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-dlg-content");
        builder.AddContent(2, Content);
        builder.CloseElement();
    }
}

/// <summary>The dialog's footer with its buttons.</summary>
public class DialogButtons : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-footer-content");
        builder.AddContent(2, ChildContent);
        builder.CloseElement();
    }
}

public class DialogButton : ComponentBase
{
    [Parameter] public string? Content { get; set; }
    [Parameter] public bool IsPrimary { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfButton>(0);
        builder.AddComponentParameter(1, "CssClass", IsPrimary ? $"e-primary {CssClass}" : CssClass);
        builder.AddComponentParameter(2, "OnClick", OnClick);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(text => text.AddContent(4, Content)));
        builder.CloseComponent();
    }
}

/// <summary>The dialog's events: Closed is raised whenever the dialog goes from shown to hidden.</summary>
public class DialogEvents : ComponentBase
{
    [CascadingParameter] private SfDialog? Dialog { get; set; }

    /// <summary>
    /// Closed is the only event offered here; Syncfusion's DialogEvents also has others such as
    /// Opened and OnClose.
    /// </summary>
    [Parameter] public EventCallback<CloseEventArgs> Closed { get; set; }

    protected override void OnParametersSet()
    {
        if (Dialog is not null) Dialog.Closed = Closed;
    }
}

public class CloseEventArgs
{
}
