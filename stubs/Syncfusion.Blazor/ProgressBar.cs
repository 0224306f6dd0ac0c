// Stands in for Syncfusion Blazor (part Syncfusion.Blazor.ProgressBar): the circular SfProgressBar with annotations.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.ProgressBar;

/// <summary>A ring filled for Value between Minimum and Maximum, with the annotations in its middle.</summary>
public class SfProgressBar : SfContainer
{
    [Parameter] public ProgressType Type { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public string? Height { get; set; }
    [Parameter] public double Value { get; set; }
    [Parameter] public double Minimum { get; set; }
    [Parameter] public double Maximum { get; set; } = 100;
    [Parameter] public double TrackThickness { get; set; } = 4;
    [Parameter] public double ProgressThickness { get; set; } = 4;
    [Parameter] public CornerType CornerRadius { get; set; }
    [Parameter] public string? TrackColor { get; set; }
    [Parameter] public string? ProgressColor { get; set; }

    protected override void RenderView(RenderTreeBuilder builder)
    {
        static string F(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);
        double share = Maximum > Minimum ? Math.Clamp((Value - Minimum) / (Maximum - Minimum), 0, 1) : 0;
        double radius = 50 - Math.Max(TrackThickness, ProgressThickness) / 2;
        double length = 2 * Math.PI * radius;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-progressbar");
        builder.AddAttribute(2, "role", "progressbar");
        builder.AddAttribute(3, "aria-valuenow", F(Value));
        builder.AddAttribute(4, "aria-valuemin", F(Minimum));
        builder.AddAttribute(5, "aria-valuemax", F(Maximum));
        builder.AddAttribute(6, "style", $"position:relative;width:{Width ?? "100%"};height:{Height ?? "100%"}");
        builder.AddMarkupContent(7,
            $"<svg viewBox=\"0 0 100 100\" width=\"100%\" height=\"100%\">" +
            $"<circle cx=\"50\" cy=\"50\" r=\"{F(radius)}\" fill=\"none\" stroke=\"{TrackColor ?? "#ddd"}\" stroke-width=\"{F(TrackThickness)}\"/>" +
            (share > 0
                ? $"<circle cx=\"50\" cy=\"50\" r=\"{F(radius)}\" fill=\"none\" stroke=\"{ProgressColor ?? "currentColor"}\" " +
                  $"stroke-width=\"{F(ProgressThickness)}\" stroke-linecap=\"{(CornerRadius == CornerType.Round ? "round" : "butt")}\" " +
                  $"stroke-dasharray=\"{F(share * length)} {F(length)}\" transform=\"rotate(-90 50 50)\"/>"
                : "") +
            "</svg>");
        foreach (ProgressBarAnnotation annotation in Child<ProgressBarAnnotations>()?.All<ProgressBarAnnotation>() ?? [])
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "e-progress-annotation");
            builder.AddAttribute(10, "style", "position:absolute;inset:0;display:flex;align-items:center;justify-content:center");
            builder.AddContent(11, annotation.ContentTemplate);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}

public class ProgressBarAnnotations : SfPart
{
}

public class ProgressBarAnnotation : SfPart
{
    [Parameter] public RenderFragment? ContentTemplate { get; set; }
}

/// <summary>
/// Only Circular exists, so every bar renders as a ring; Syncfusion's ProgressType also has Linear,
/// which is its default.
/// </summary>
public enum ProgressType { Circular }

public enum CornerType { Auto, Round }
