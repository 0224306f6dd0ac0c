// Stands in for Syncfusion Blazor (part Syncfusion.Blazor.Buttons): SfButton and SfSwitch.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Buttons;

/// <summary>A button; OnClick (also written onclick) is its click, further attributes (title …) go onto the button element.</summary>
public class SfButton : ComponentBase
{
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
    /// <summary>
    /// Parameters this stub does not define, such as Syncfusion's IsPrimary or IconCss, are caught
    /// here. They are written onto the button as plain HTML attributes instead of taking effect.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? Attributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddMultipleAttributes(2, Attributes);
        builder.AddAttribute(3, "class", $"e-btn {CssClass}".Trim());
        builder.AddAttribute(4, "disabled", Disabled);
        builder.AddAttribute(5, "onclick", OnClick);
        builder.AddContent(6, ChildContent);
        builder.CloseElement();
    }
}

/// <summary>An on/off switch bound with @bind-Checked.</summary>
public class SfSwitch<TChecked> : ComponentBase
{
    [Parameter] public TChecked Checked { get; set; } = default!;
    [Parameter] public EventCallback<TChecked> CheckedChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", "checkbox");
        builder.AddAttribute(2, "role", "switch");
        builder.AddAttribute(3, "class", "e-switch");
        builder.AddAttribute(4, "checked", Checked is true);
        builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            Checked = (TChecked)(object)(e.Value is true);
            return CheckedChanged.InvokeAsync(Checked);
        }));
        builder.CloseElement();
    }
}
