/*
 * Renders one record cell as a div with an icon span, a title span, a value span and a span for
 * the optional When text, always in that order. The component only displays its four parameters
 * and holds no state of its own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Dalrerix.Shared.Components;

/// <summary>
/// A record cell: icon, title, value - e.g. "Höchster
/// Tageswert: 12,30 kWh · 06.05.2025".
/// </summary>
public class RecordTile : ComponentBase
{
    [Parameter, EditorRequired] public string IconName { get; set; } = "";
    [Parameter, EditorRequired] public string Title { get; set; } = "";
    [Parameter, EditorRequired] public string Value { get; set; } = "";
    /// <summary>
    /// May be null; the record-when span is still rendered, just empty, so the markup always has
    /// the same four spans.
    /// </summary>
    [Parameter] public string? When { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "record");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "record-icon");
        builder.OpenComponent<Icon>(4);
        builder.AddComponentParameter(5, nameof(Icon.Name), IconName);
        // The icon size is fixed at 22 here and is not a parameter, so every record tile shows its
        // icon at the same size.
        builder.AddComponentParameter(6, nameof(Icon.Size), 22);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(7, "\r\n    ");
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "record-title");
        builder.AddContent(10, Title);
        builder.CloseElement();

        builder.AddMarkupContent(11, "\r\n    ");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "record-value");
        builder.AddContent(14, Value);
        builder.CloseElement();

        builder.AddMarkupContent(15, "\r\n    ");
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "record-when");
        builder.AddContent(18, When);
        builder.CloseElement();

        builder.CloseElement();
    }
}
