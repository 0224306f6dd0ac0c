/*
 * Renders a floating link with a plus icon and a text label. By default it points to the
 * new-reading page, and both the target and the label can be replaced through parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Dalrerix.Shared.Components;

/// <summary>
/// Floating-Action-Button mit Plus-Symbol, der auf eine Erfassungsseite verlinkt.
/// </summary>
public class Fab : ComponentBase
{
    /// <summary>
    /// A relative path, so the browser resolves it against the app's base address.
    /// </summary>
    [Parameter] public string Href { get; set; } = "readings/new";
    [Parameter] public string Label { get; set; } = "Ablesung erfassen";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "class", "fab");
        builder.AddAttribute(2, "href", Href);
        builder.OpenComponent<Icon>(3);
        builder.AddComponentParameter(4, "Name", "plus");
        builder.AddComponentParameter(5, "Size", 20);
        builder.CloseComponent();
        builder.AddContent(6, Label);
        builder.CloseElement();
    }
}
