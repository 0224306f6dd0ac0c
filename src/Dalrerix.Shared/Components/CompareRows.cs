using Microsoft.AspNetCore.Components;
using Dalrerix.Core.Calculation;

namespace Dalrerix.Shared.Components;

/// <summary>
/// Vergleichs-Stats zum Vorjahr: Wert, daneben die Veraenderung.
/// Ohne Vorjahr erscheint der Text "kein Vorjahreswert" statt der Zeile, die dann leer bliebe.
/// </summary>
public class CompareRows : ComponentBase
{
    [Parameter, EditorRequired] public PeriodTotals Current { get; set; } = null!;
    /// <summary>Summen desselben Zeitraums im Vorjahr; null = kein Vorjahreswert.</summary>
    [Parameter] public PeriodTotals? Previous { get; set; }

    private string PreviousText(string value) => Previous is null ? "kein Vorjahreswert" : $"Vorjahr {value}";

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "compare");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "compare-row");
        __builder.OpenElement(4, "span");
        __builder.AddAttribute(5, "class", "compare-label");
        __builder.OpenComponent<Icon>(6);
        __builder.AddComponentParameter(7, "Name", (object)"sun");
        __builder.AddComponentParameter(8, "Size", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(20));
        __builder.CloseComponent();
        __builder.AddContent(9, "Produktion");
        __builder.CloseElement();
        __builder.AddMarkupContent(10, "\r\n        ");
        __builder.OpenElement(11, "span");
        __builder.AddAttribute(12, "class", "compare-value");
        __builder.AddContent(13, Format.Kwh(new Decimal?(Current.Production), 0));
        __builder.CloseElement();
        __builder.AddMarkupContent(14, "\r\n        ");
        __builder.OpenElement(15, "span");
        __builder.AddAttribute(16, "class", "compare-meta");
        __builder.OpenComponent<Trend>(17);
        __builder.AddComponentParameter(18, "Current", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Decimal?>(new Decimal?(Current.Production)));
        __builder.AddComponentParameter(19, "Previous", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Decimal?>(Previous?.Production));
        __builder.CloseComponent();
        __builder.AddMarkupContent(20, "\r\n            ");
        __builder.AddContent(21, PreviousText(Format.Kwh(Previous?.Production, 0)));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(22, "\r\n    ");
        __builder.OpenElement(23, "div");
        __builder.AddAttribute(24, "class", "compare-row");
        __builder.OpenElement(25, "span");
        __builder.AddAttribute(26, "class", "compare-label");
        __builder.OpenComponent<Icon>(27);
        __builder.AddComponentParameter(28, "Name", (object)"euro");
        __builder.AddComponentParameter(29, "Size", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(20));
        __builder.CloseComponent();
        __builder.AddContent(30, "Nutzen");
        __builder.CloseElement();
        __builder.AddMarkupContent(31, "\r\n        ");
        __builder.OpenElement(32, "span");
        __builder.AddAttribute(33, "class", "compare-value");
        __builder.AddContent(34, Format.Euro(new Decimal?(Current.Benefit)));
        __builder.CloseElement();
        __builder.AddMarkupContent(35, "\r\n        ");
        __builder.OpenElement(36, "span");
        __builder.AddAttribute(37, "class", "compare-meta");
        __builder.OpenComponent<Trend>(38);
        __builder.AddComponentParameter(39, "Current", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Decimal?>(new Decimal?(Current.Benefit)));
        __builder.AddComponentParameter(40, "Previous", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Decimal?>(Previous?.Benefit));
        __builder.CloseComponent();
        __builder.AddMarkupContent(41, "\r\n            ");
        __builder.AddContent(42, PreviousText(Format.Euro(Previous?.Benefit)));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(43, "\r\n    ");
        __builder.OpenElement(44, "div");
        __builder.AddAttribute(45, "class", "compare-row");
        __builder.OpenElement(46, "span");
        __builder.AddAttribute(47, "class", "compare-label");
        __builder.OpenComponent<Icon>(48);
        __builder.AddComponentParameter(49, "Name", (object)"leaf");
        __builder.AddComponentParameter(50, "Size", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(20));
        __builder.CloseComponent();
        __builder.AddContent(51, "Eigenverbrauch");
        __builder.CloseElement();
        __builder.AddMarkupContent(52, "\r\n        ");
        __builder.OpenElement(53, "span");
        __builder.AddAttribute(54, "class", "compare-value");
        __builder.AddContent(55, Format.Kwh(new Decimal?(Current.SelfConsumption), 0));
        __builder.CloseElement();
        __builder.AddMarkupContent(56, "\r\n        ");
        __builder.OpenElement(57, "span");
        __builder.AddAttribute(58, "class", "compare-meta");
        __builder.OpenComponent<Trend>(59);
        __builder.AddComponentParameter(60, "Current", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Decimal?>(Current.SelfConsumptionRate));
        __builder.AddComponentParameter(61, "Previous", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Decimal?>(Previous?.SelfConsumptionRate));
        __builder.AddComponentParameter(62, "Points", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        __builder.AddComponentParameter(63, "Title", (object)"Eigenverbrauchsquote");
        __builder.CloseComponent();
        __builder.AddMarkupContent(64, "\r\n            Quote ");
        __builder.AddContent(65, Format.Percent(Current.SelfConsumptionRate, 1));
        __builder.AddContent(66, Previous is null ? "" : $", Vorjahr {Format.Percent(Previous.SelfConsumptionRate, 1)}");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(67, "\r\n    ");
        __builder.OpenElement(68, "div");
        __builder.AddAttribute(69, "class", "compare-row");
        __builder.OpenElement(70, "span");
        __builder.AddAttribute(71, "class", "compare-label");
        __builder.OpenComponent<Icon>(72);
        __builder.AddComponentParameter(73, "Name", (object)"house-bolt");
        __builder.AddComponentParameter(74, "Size", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(20));
        __builder.CloseComponent();
        __builder.AddContent(75, "Autarkie");
        __builder.CloseElement();
        __builder.AddMarkupContent(76, "\r\n        ");
        __builder.OpenElement(77, "span");
        __builder.AddAttribute(78, "class", "compare-value");
        __builder.AddContent(79, Format.Percent(Current.Autarky, 1));
        __builder.CloseElement();
        __builder.AddMarkupContent(80, "\r\n        ");
        __builder.OpenElement(81, "span");
        __builder.AddAttribute(82, "class", "compare-meta");
        __builder.OpenComponent<Trend>(83);
        __builder.AddComponentParameter(84, "Current", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Decimal?>(Current.Autarky));
        __builder.AddComponentParameter(85, "Previous", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Decimal?>(Previous?.Autarky));
        __builder.AddComponentParameter(86, "Points", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        __builder.CloseComponent();
        __builder.AddMarkupContent(87, "\r\n            ");
        __builder.AddContent(88, PreviousText(Format.Percent(Previous?.Autarky, 1)));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
