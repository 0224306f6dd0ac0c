/*
 * Shows a modal confirmation dialog and turns the user's answer into an awaited bool. AskAsync
 * stores title, message, button text and danger flag in fields, makes the dialog visible,
 * re-renders, and returns the task of a fresh TaskCompletionSource. The render tree wires the
 * confirm button to Complete(true), and the cancel button and the dialog's Closed event to
 * Complete(false), so every way out settles that same task.
 */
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
    /// <summary>
    /// Task source of the question currently shown; all completions use TrySetResult, so any
    /// completion after the first on the same source is ignored.
    /// </summary>
    private TaskCompletionSource<bool>? _pending;

    public Task<bool> AskAsync(string title, string message, string confirmText = "OK", bool danger = true)
    {
        // A new question while one is still open answers the old one with false, so its awaiting
        // caller is not left hanging.
        _pending?.TrySetResult(false);
        _pending = new TaskCompletionSource<bool>();
        (_title, _message, _confirmText, _danger) = (title, message, confirmText, danger);
        _visible = true;
        // AskAsync is called directly rather than through an event handler, so without this the
        // dialog would not show until something else re-renders the component.
        StateHasChanged();
        return _pending.Task;
    }

    /// <summary>
    /// Hides the dialog and settles the pending task; when a button click is followed by the Closed
    /// event, the later Complete(false) leaves the first result in place.
    /// </summary>
    private void Complete(bool result)
    {
        _visible = false;
        _pending?.TrySetResult(result);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Width", "420px");
        builder.AddComponentParameter(2, "IsModal", true);
        builder.AddComponentParameter(3, "ShowCloseIcon", true);
        builder.AddComponentParameter(4, "Header", _title);
        builder.AddComponentParameter(5, "CssClass", "confirm-dialog");
        builder.AddComponentParameter(6, "Visible", _visible);
        // Keeps _visible in step when the dialog hides itself, such as through the close icon, so
        // the next render does not reopen it.
        builder.AddComponentParameter(7, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _visible = value));
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogEvents>(9);
            dialog.AddComponentParameter(10, "Closed", EventCallback.Factory.Create<CloseEventArgs>(this, () => Complete(false)));
            dialog.CloseComponent();
            dialog.AddMarkupContent(11, "\r\n    ");
            dialog.OpenComponent<DialogTemplates>(12);
            dialog.AddAttribute(13, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(14, "p");
                content.AddContent(15, _message);
                content.CloseElement();
            }));
            dialog.CloseComponent();
            dialog.AddMarkupContent(16, "\r\n    ");
            dialog.OpenComponent<DialogButtons>(17);
            dialog.AddAttribute(18, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<DialogButton>(19);
                buttons.AddComponentParameter(20, "Content", _confirmText);
                buttons.AddComponentParameter(21, "IsPrimary", true);
                // The danger flag only changes the CSS class of the confirm button.
                buttons.AddComponentParameter(22, "CssClass", _danger ? "e-danger" : "");
                buttons.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Complete(true)));
                buttons.CloseComponent();
                buttons.AddMarkupContent(24, "\r\n        ");
                buttons.OpenComponent<DialogButton>(25);
                buttons.AddComponentParameter(26, "Content", "Abbrechen");
                buttons.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Complete(false)));
                buttons.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
