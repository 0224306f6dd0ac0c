// Stands in for Syncfusion Blazor (part Syncfusion.Blazor.Notifications): SfToast, ToastModel and ToastPosition.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Notifications;

/// <summary>Shows toasts from <see cref="ShowAsync"/>, each until its timeout has passed (0: until closed).</summary>
public class SfToast : SfContainer
{
    private readonly List<ToastModel> _toasts = [];

    [Parameter] public int Timeout { get; set; } = 5000;
    [Parameter] public bool ShowCloseButton { get; set; }

    public Task ShowAsync(ToastModel toast)
    {
        _toasts.Add(toast);
        Refresh();
        int timeout = toast.Timeout ?? Timeout;
        if (timeout > 0) _ = HideLaterAsync(toast, timeout);
        return Task.CompletedTask;
    }

    private async Task HideLaterAsync(ToastModel toast, int timeout)
    {
        await Task.Delay(timeout);
        await InvokeAsync(() => Hide(toast));
    }

    private void Hide(ToastModel toast)
    {
        if (_toasts.Remove(toast)) Refresh();
    }

    protected override void RenderView(RenderTreeBuilder builder)
    {
        if (_toasts.Count == 0) return;
        ToastPosition? position = Child<ToastPosition>();
        string x = position?.X?.ToLowerInvariant() switch
        {
            "left" => "left:1rem",
            "center" => "left:50%;transform:translateX(-50%)",
            _ => "right:1rem"
        };
        string y = position?.Y?.ToLowerInvariant() == "bottom" ? "bottom:1rem" : "top:1rem";
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-toast-container");
        builder.AddAttribute(2, "style", $"position:fixed;z-index:1100;{x};{y}");
        foreach (ToastModel toast in _toasts)
        {
            builder.OpenElement(3, "div");
            builder.SetKey(toast);
            builder.AddAttribute(4, "class", $"e-toast {toast.CssClass}".Trim());
            builder.AddAttribute(5, "role", "alert");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "e-toast-content");
            builder.AddContent(8, toast.Content);
            builder.CloseElement();
            if (ShowCloseButton)
            {
                builder.OpenElement(9, "button");
                builder.AddAttribute(10, "type", "button");
                builder.AddAttribute(11, "class", "e-toast-close-icon");
                builder.AddAttribute(12, "title", Text("Toast_Close"));
                builder.AddAttribute(13, "aria-label", Text("Toast_Close"));
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Hide(toast)));
                builder.AddContent(15, "×");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}

/// <summary>
/// Only Content and CssClass are shown; this model has no Title, which Syncfusion's ToastModel
/// offers.
/// </summary>
public class ToastModel
{
    public string? Content { get; set; }
    public string? CssClass { get; set; }
    /// <summary>Milliseconds the toast stays; null takes the toast component's Timeout.</summary>
    public int? Timeout { get; set; }
}

/// <summary>Where the toasts appear: X Left/Center/Right, Y Top/Bottom.</summary>
public class ToastPosition : SfPart
{
    [Parameter] public string? X { get; set; }
    [Parameter] public string? Y { get; set; }
}
