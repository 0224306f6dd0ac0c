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
    [Parameter] public string? When { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "record");

        __builder.OpenElement(2, "span");
        __builder.AddAttribute(3, "class", "record-icon");
        __builder.OpenComponent<Icon>(4);
        __builder.AddComponentParameter(5, nameof(Icon.Name), IconName);
        __builder.AddComponentParameter(6, nameof(Icon.Size), 22);
        __builder.CloseComponent();
        __builder.CloseElement();

        __builder.AddMarkupContent(7, "\r\n    ");
        __builder.OpenElement(8, "span");
        __builder.AddAttribute(9, "class", "record-title");
        __builder.AddContent(10, Title);
        __builder.CloseElement();

        __builder.AddMarkupContent(11, "\r\n    ");
        __builder.OpenElement(12, "span");
        __builder.AddAttribute(13, "class", "record-value");
        __builder.AddContent(14, Value);
        __builder.CloseElement();

        __builder.AddMarkupContent(15, "\r\n    ");
        __builder.OpenElement(16, "span");
        __builder.AddAttribute(17, "class", "record-when");
        __builder.AddContent(18, When);
        __builder.CloseElement();

        __builder.CloseElement();
    }
}
