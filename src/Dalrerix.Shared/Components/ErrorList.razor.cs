/*
 * Shows a list of German error texts as one alert notice with a warning icon. A single message
 * renders as a plain span and several render as a bulleted list. A null or empty list renders
 * nothing at all.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Dalrerix.Shared.Components;

/// <summary>
/// Mehrzeilige Meldung deutscher Fehlertexte (z. B. Validierungsfehler beim Speichern).
/// </summary>
public class ErrorList : ComponentBase
{
    [Parameter]
    public IReadOnlyList<string>? Errors { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The property pattern rejects both null and an empty list in one check, so callers can
        // always pass the list unconditionally.
        if (Errors is not { Count: > 0 } errors) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "notice error");
        builder.AddAttribute(2, "role", "alert");
        builder.OpenComponent<Icon>(3);
        builder.AddComponentParameter(4, "Name", "warning");
        builder.AddComponentParameter(5, "Size", 20);
        builder.CloseComponent();

        // One message gets no bullet list; two or more are each rendered as an li with the same
        // sequence numbers.
        if (errors.Count == 1)
        {
            builder.OpenElement(6, "span");
            builder.AddContent(7, errors[0]);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(8, "ul");
            foreach (var error in errors)
            {
                builder.OpenElement(9, "li");
                builder.AddContent(10, error);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
