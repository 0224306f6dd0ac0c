/*
 * Renders a metric tile as nested div and span elements: a top row with an Icon and a label, then
 * the value, then an optional hint and any child content. It composes the Icon component rather
 * than writing SVG directly.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Dalrerix.Shared.Components;

/// <summary>Tile with an iconed label, a large value, an optional hint and optional child content.</summary>
public class KpiCard : ComponentBase
{
    [Parameter, EditorRequired] public string Label { get; set; } = "";
    [Parameter, EditorRequired] public string Value { get; set; } = "";
    [Parameter, EditorRequired] public string IconName { get; set; } = "";
    [Parameter] public string? Hint { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "kpi");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "kpi-top");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "kpi-icon");
        // Always uses a fixed 20 pixel icon, so callers can change only the icon name and not its
        // size.
        builder.OpenComponent<Icon>(6);
        builder.AddComponentParameter(7, nameof(Icon.Name), IconName);
        builder.AddComponentParameter(8, nameof(Icon.Size), 20);
        builder.CloseComponent();
        builder.CloseElement();
        // Literal whitespace between the icon span and the label span; inline elements render it
        // as a visible gap.
        builder.AddMarkupContent(9, "\r\n        ");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "kpi-label");
        builder.AddContent(12, Label);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(13, "\r\n    ");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "kpi-value");
        builder.AddContent(16, Value);
        builder.CloseElement();

        // The hint div is left out when Hint is null or empty, so its class never appears on an
        // empty element.
        if (!string.IsNullOrEmpty(Hint))
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "kpi-hint");
            builder.AddContent(19, Hint);
            builder.CloseElement();
        }

        // Adds nothing when ChildContent is null; otherwise it renders inside the tile after the
        // value and any hint.
        builder.AddContent(20, ChildContent);
        builder.CloseElement();
    }
}
