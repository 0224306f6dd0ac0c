using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Popups;

namespace Dalrerix.Shared.Components;

/// <summary>
/// App-Dialog statt browsernativer <c>window.confirm()</c>-Popups.
/// <see cref="AskAsync"/> liefert abwartend
/// <c>true</c> bei Bestätigung, <c>false</c> bei Abbrechen/Schließen.
/// </summary>
public class ConfirmDialog : ComponentBase
{
    private bool _visible;
    private bool _danger;
    private string _title = "";
    private string _message = "";
    private string _confirmText = "OK";
    private TaskCompletionSource<bool>? _pending;

    public Task<bool> AskAsync(string title, string message, string confirmText = "OK", bool danger = true)
    {
        _pending?.TrySetResult(false);
        _pending = new TaskCompletionSource<bool>();
        (_title, _message, _confirmText, _danger) = (title, message, confirmText, danger);
        _visible = true;
        StateHasChanged();
        return _pending.Task;
    }

    private void Complete(bool result)
    {
        _visible = false;
        _pending?.TrySetResult(result);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<SfDialog>(0);
        __builder.AddComponentParameter(1, "Width", (object)"420px");
        __builder.AddComponentParameter(2, "IsModal", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        __builder.AddComponentParameter(3, "ShowCloseIcon", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        __builder.AddComponentParameter(4, "Header", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_title));
        __builder.AddComponentParameter(5, "CssClass", (object)"confirm-dialog");
        __builder.AddComponentParameter(6, "Visible", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_visible));
        __builder.AddComponentParameter(7, "VisibleChanged", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>((object)this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<bool>((object)this, __value => _visible = __value, _visible))));
        __builder.AddAttribute(8, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder2) =>
        {
            __builder2.OpenComponent<DialogEvents>(9);
            __builder2.AddComponentParameter(10, "Closed", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<CloseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<CloseEventArgs>((object)this, (Action)(() => Complete(false)))));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(11, "\r\n    ");
            __builder2.OpenComponent<DialogTemplates>(12);
            __builder2.AddAttribute(13, "Content", (RenderFragment)((RenderTreeBuilder __builder3) =>
            {
                __builder3.OpenElement(14, "p");
                __builder3.AddContent(15, _message);
                __builder3.CloseElement();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(16, "\r\n    ");
            __builder2.OpenComponent<DialogButtons>(17);
            __builder2.AddAttribute(18, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) =>
            {
                __builder3.OpenComponent<DialogButton>(19);
                __builder3.AddComponentParameter(20, "Content", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_confirmText));
                __builder3.AddComponentParameter(21, "IsPrimary", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder3.AddComponentParameter(22, "CssClass", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_danger ? "e-danger" : ""));
                __builder3.AddComponentParameter(23, "OnClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>((object)this, (Action)(() => Complete(true)))));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(24, "\r\n        ");
                __builder3.OpenComponent<DialogButton>(25);
                __builder3.AddComponentParameter(26, "Content", (object)"Abbrechen");
                __builder3.AddComponentParameter(27, "OnClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>((object)this, (Action)(() => Complete(false)))));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
}
