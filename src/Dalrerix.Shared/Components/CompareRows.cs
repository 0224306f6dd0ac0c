/*
 * Renders a comparison block of four rows: production, benefit, self-consumption and autarky from
 * Current, each set against the same figure from Previous. Every row has the same three spans: an
 * icon label, the current value, and a meta span. The meta span holds a Trend component fed with
 * the current and previous figure, followed by a previous-year text. When Previous is null, three
 * rows fall back to "kein Vorjahreswert" through PreviousText, while the self-consumption row
 * simply omits its previous-year part.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Dalrerix.Core.Calculation;

namespace Dalrerix.Shared.Components;

/// <summary>
/// Vergleichs-Stats zum Vorjahr: Wert, daneben die Veraenderung.
/// Ohne Vorjahr erscheint der Text "kein Vorjahreswert" statt der Zeile, die dann leer bliebe.
/// </summary>
public class CompareRows : ComponentBase
{
    /// <summary>
    /// Every row reads this directly with no null check, so the component must not render before it
    /// is set.
    /// </summary>
    [Parameter, EditorRequired] public PeriodTotals Current { get; set; } = null!;
    /// <summary>Summen desselben Zeitraums im Vorjahr; null = kein Vorjahreswert.</summary>
    [Parameter] public PeriodTotals? Previous { get; set; }

    /// <summary>
    /// Takes an already formatted previous-year value and ignores it when Previous is null, so
    /// formatting a null figure never reaches the page; with Previous set, a value "X" becomes
    /// "Vorjahr X".
    /// </summary>
    private string PreviousText(string value) => Previous is null ? "kein Vorjahreswert" : $"Vorjahr {value}";

    /// <summary>
    /// Sequence numbers are literal constants, one per call site and rising from 0 to 88, so
    /// Blazor's diff can match frames between renders; a new frame needs its own unused constant
    /// rather than a computed one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "compare");
        // Production row: the value is shown in kWh with zero decimals, and the trend compares the
        // raw production totals.
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "compare-row");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "compare-label");
        builder.OpenComponent<Icon>(6);
        builder.AddComponentParameter(7, "Name", "sun");
        builder.AddComponentParameter(8, "Size", 20);
        builder.CloseComponent();
        builder.AddContent(9, "Produktion");
        builder.CloseElement();
        // These whitespace text nodes keep the gaps between the inline spans; dropping them
        // changes the spacing between label, value and meta.
        builder.AddMarkupContent(10, "\r\n        ");
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "compare-value");
        builder.AddContent(13, Format.Kwh(Current.Production, 0));
        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n        ");
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "compare-meta");
        builder.OpenComponent<Trend>(17);
        builder.AddComponentParameter(18, "Current", Current.Production);
        // With no previous year, Trend receives null here rather than a number.
        builder.AddComponentParameter(19, "Previous", Previous?.Production);
        builder.CloseComponent();
        builder.AddMarkupContent(20, "\r\n            ");
        // Format.Kwh still runs on a null figure here; PreviousText discards its result in that
        // case.
        builder.AddContent(21, PreviousText(Format.Kwh(Previous?.Production, 0)));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(22, "\r\n    ");
        // Benefit row: the value is formatted as euros, and the trend compares the benefit totals.
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "compare-row");
        builder.OpenElement(25, "span");
        builder.AddAttribute(26, "class", "compare-label");
        builder.OpenComponent<Icon>(27);
        builder.AddComponentParameter(28, "Name", "euro");
        builder.AddComponentParameter(29, "Size", 20);
        builder.CloseComponent();
        builder.AddContent(30, "Nutzen");
        builder.CloseElement();
        builder.AddMarkupContent(31, "\r\n        ");
        builder.OpenElement(32, "span");
        builder.AddAttribute(33, "class", "compare-value");
        builder.AddContent(34, Format.Euro(Current.Benefit));
        builder.CloseElement();
        builder.AddMarkupContent(35, "\r\n        ");
        builder.OpenElement(36, "span");
        builder.AddAttribute(37, "class", "compare-meta");
        builder.OpenComponent<Trend>(38);
        builder.AddComponentParameter(39, "Current", Current.Benefit);
        builder.AddComponentParameter(40, "Previous", Previous?.Benefit);
        builder.CloseComponent();
        builder.AddMarkupContent(41, "\r\n            ");
        builder.AddContent(42, PreviousText(Format.Euro(Previous?.Benefit)));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(43, "\r\n    ");
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "compare-row");
        builder.OpenElement(46, "span");
        builder.AddAttribute(47, "class", "compare-label");
        builder.OpenComponent<Icon>(48);
        builder.AddComponentParameter(49, "Name", "leaf");
        builder.AddComponentParameter(50, "Size", 20);
        builder.CloseComponent();
        builder.AddContent(51, "Eigenverbrauch");
        builder.CloseElement();
        builder.AddMarkupContent(52, "\r\n        ");
        builder.OpenElement(53, "span");
        builder.AddAttribute(54, "class", "compare-value");
        // The value shown is self-consumption in kWh, but the trend below compares
        // SelfConsumptionRate, so the change reflects the share, not the amount.
        builder.AddContent(55, Format.Kwh(Current.SelfConsumption, 0));
        builder.CloseElement();
        builder.AddMarkupContent(56, "\r\n        ");
        builder.OpenElement(57, "span");
        builder.AddAttribute(58, "class", "compare-meta");
        builder.OpenComponent<Trend>(59);
        builder.AddComponentParameter(60, "Current", Current.SelfConsumptionRate);
        builder.AddComponentParameter(61, "Previous", Previous?.SelfConsumptionRate);
        // Points is set as in the autarky row, the other row whose trend compares a rate.
        builder.AddComponentParameter(62, "Points", true);
        builder.AddComponentParameter(63, "Title", "Eigenverbrauchsquote");
        builder.CloseComponent();
        // The meta text starts with the current rate at one decimal, followed by the previous rate
        // only when one exists.
        builder.AddMarkupContent(64, "\r\n            Quote ");
        builder.AddContent(65, Format.Percent(Current.SelfConsumptionRate, 1));
        // Unlike the other rows, this one does not use PreviousText: with no previous year it adds
        // nothing instead of "kein Vorjahreswert".
        builder.AddContent(66, Previous is null ? "" : $", Vorjahr {Format.Percent(Previous.SelfConsumptionRate, 1)}");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(67, "\r\n    ");
        builder.OpenElement(68, "div");
        builder.AddAttribute(69, "class", "compare-row");
        builder.OpenElement(70, "span");
        builder.AddAttribute(71, "class", "compare-label");
        builder.OpenComponent<Icon>(72);
        builder.AddComponentParameter(73, "Name", "house-bolt");
        builder.AddComponentParameter(74, "Size", 20);
        builder.CloseComponent();
        builder.AddContent(75, "Autarkie");
        builder.CloseElement();
        builder.AddMarkupContent(76, "\r\n        ");
        builder.OpenElement(77, "span");
        builder.AddAttribute(78, "class", "compare-value");
        // Autarky row: a percentage with one decimal, compared with Points set like the
        // self-consumption rate.
        builder.AddContent(79, Format.Percent(Current.Autarky, 1));
        builder.CloseElement();
        builder.AddMarkupContent(80, "\r\n        ");
        builder.OpenElement(81, "span");
        builder.AddAttribute(82, "class", "compare-meta");
        builder.OpenComponent<Trend>(83);
        builder.AddComponentParameter(84, "Current", Current.Autarky);
        builder.AddComponentParameter(85, "Previous", Previous?.Autarky);
        builder.AddComponentParameter(86, "Points", true);
        builder.CloseComponent();
        builder.AddMarkupContent(87, "\r\n            ");
        builder.AddContent(88, PreviousText(Format.Percent(Previous?.Autarky, 1)));
        builder.CloseElement();
        builder.CloseElement();
        // Closes the outer compare div opened at sequence 0.
        builder.CloseElement();
    }
}
