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

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "kpi");

        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "kpi-top");
        __builder.OpenElement(4, "span");
        __builder.AddAttribute(5, "class", "kpi-icon");
        __builder.OpenComponent<Icon>(6);
        __builder.AddComponentParameter(7, nameof(Icon.Name), IconName);
        __builder.AddComponentParameter(8, nameof(Icon.Size), 20);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(9, "\r\n        ");
        __builder.OpenElement(10, "span");
        __builder.AddAttribute(11, "class", "kpi-label");
        __builder.AddContent(12, Label);
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.AddMarkupContent(13, "\r\n    ");
        __builder.OpenElement(14, "div");
        __builder.AddAttribute(15, "class", "kpi-value");
        __builder.AddContent(16, Value);
        __builder.CloseElement();

        if (!string.IsNullOrEmpty(Hint))
        {
            __builder.OpenElement(17, "div");
            __builder.AddAttribute(18, "class", "kpi-hint");
            __builder.AddContent(19, Hint);
            __builder.CloseElement();
        }

        __builder.AddContent(20, ChildContent);
        __builder.CloseElement();
    }
}
