using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Dalrerix.Shared.Components;

/// <summary>
/// Page heading: optional eyebrow line, the title and - on wide screens - action
/// buttons that sit to its right.
/// </summary>
public class PageHead : ComponentBase
{
    /// <summary>Optional small line above the title.</summary>
    [Parameter] public string? Eyebrow { get; set; }

    /// <summary>The page title.</summary>
    [Parameter, EditorRequired] public string Title { get; set; } = "";

    /// <summary>Action buttons, rendered in the header's trailing column.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// True keeps the actions in the header on small screens too, instead of
    /// tucking them under the title as a full-width bar.
    /// </summary>
    [Parameter] public bool ActionsOnMobile { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "page-head");

        __builder.OpenElement(2, "div");
        if (!string.IsNullOrEmpty(Eyebrow))
        {
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "eyebrow");
            __builder.AddContent(5, Eyebrow);
            __builder.CloseElement();
        }
        __builder.OpenElement(6, "h1");
        __builder.AddAttribute(7, "class", "page-title");
        __builder.AddContent(8, Title);
        __builder.CloseElement();
        __builder.CloseElement();

        if (ChildContent is not null)
        {
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class",
                "page-actions " + (ActionsOnMobile ? "" : "only-desktop"));
            __builder.AddContent(11, ChildContent);
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }
}
