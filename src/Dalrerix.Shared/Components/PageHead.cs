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

    /// <summary>
    /// The eyebrow/title block and the actions block are siblings inside page-head, so the actions
    /// always follow the title in the markup.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "page-head");

        builder.OpenElement(2, "div");
        // A null or empty eyebrow emits no element at all, not an empty line.
        if (!string.IsNullOrEmpty(Eyebrow))
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "eyebrow");
            builder.AddContent(5, Eyebrow);
            builder.CloseElement();
        }
        builder.OpenElement(6, "h1");
        builder.AddAttribute(7, "class", "page-title");
        builder.AddContent(8, Title);
        builder.CloseElement();
        builder.CloseElement();

        // Without actions the trailing column is left out entirely.
        if (ChildContent is not null)
        {
            builder.OpenElement(9, "div");
            // The only-desktop class is added only when ActionsOnMobile is false. With it true,
            // the class string is just "page-actions ".
            builder.AddAttribute(10, "class",
                "page-actions " + (ActionsOnMobile ? "" : "only-desktop"));
            builder.AddContent(11, ChildContent);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
