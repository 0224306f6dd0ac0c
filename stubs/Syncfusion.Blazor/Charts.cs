// Stands in for Syncfusion Blazor (part Syncfusion.Blazor.Charts): SfChart drawn as plain SVG, and its settings.
using System.Collections;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Charts;

/// <summary>
/// Draws each ChartSeries from its DataSource (XName, YName) as SVG on a category, date or number x axis and
/// on the primary or a named (ChartAxes) y axis: columns side by side or stacked, lines, spline and step lines
/// as polylines, areas and stacked areas as polygons. The legend lists the series.
/// With the tooltip enabled, hovering a point shows all series values there.
/// </summary>
public class SfChart : SfContainer
{
    /// <summary>Width of the plot in drawing units, and the plot width in pixels assumed when labels are thinned out.</summary>
    private const double PW = 1000, NominalWidth = 500;

    [Parameter] public Theme Theme { get; set; }
    [Parameter] public string? Height { get; set; }
    [Parameter] public string? Background { get; set; }

    private string TextColor => Theme == Theme.Fluent2Dark ? "#C8C8C8" : "#616161";
    private string LineColor => Theme == Theme.Fluent2Dark ? "#484848" : "#E0E0E0";

    protected override void RenderView(RenderTreeBuilder builder)
    {
        List<ChartSeries> series = Child<ChartSeriesCollection>()?.All<ChartSeries>().ToList() ?? [];
        ChartLegendSettings legend = Child<ChartLegendSettings>() ?? new();
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-chart");
        builder.AddAttribute(2, "style", $"background:{Background}");
        if (legend.Visible && legend.Position == LegendPosition.Top) builder.AddContent(3, Legend(series, legend));
        builder.AddMarkupContent(4, Svg(series));
        if (legend.Visible && legend.Position != LegendPosition.Top) builder.AddContent(5, Legend(series, legend));
        builder.CloseElement();
    }

    private RenderFragment Legend(List<ChartSeries> series, ChartLegendSettings legend) => builder =>
    {
        ChartLegendTextStyle? text = legend.Child<ChartLegendTextStyle>();
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-chart-legend");
        builder.AddAttribute(2, "style", "display:flex;flex-wrap:wrap;justify-content:center;gap:4px 16px");
        // Legend items here are plain text, and clicking one does not hide its series as it does
        // in Syncfusion.
        foreach (ChartSeries s in series)
        {
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "e-legend-item");
            builder.AddAttribute(5, "style", $"color:{text?.Color ?? TextColor};font-size:{text?.Size ?? "13px"}");
            builder.AddMarkupContent(6, $"<span style=\"display:inline-block;width:10px;height:10px;margin-right:6px;border-radius:2px;background:{s.Fill}\"></span>");
            builder.AddContent(7, s.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    private sealed record Point(ChartSeries Series, double Pos, double? Y, double Y0, double Y1, string Label);

    private sealed record Scale(double Min, double Max, double Step);

    private string Svg(List<ChartSeries> all)
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // Only pixel heights are read; a percentage such as 100% falls back to 400 pixels here,
        // while Syncfusion accepts percentages.
        double height = double.TryParse(Height?.Replace("px", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out double h) ? h : 400;
        ChartAxis xAxis = Child<ChartPrimaryXAxis>() ?? new ChartPrimaryXAxis();
        ChartAxis yAxis = Child<ChartPrimaryYAxis>() ?? new ChartPrimaryYAxis();
        List<ChartAxis> extraAxes = Child<ChartAxes>()?.All<ChartAxis>().ToList() ?? [];
        ChartAxis AxisOf(ChartSeries s) => extraAxes.FirstOrDefault(a => a.Name == s.YAxisName) ?? yAxis;
        bool category = xAxis.ValueType == ValueType.Category;

        // Data: x position (category index or number), y and, for columns and areas, the base it stands on.
        var categories = new List<string>();
        var stacks = new Dictionary<(bool, ChartAxis, double), double>();
        var points = new List<Point>();
        foreach (ChartSeries s in all)
        {
            foreach (object item in Items(s.DataSource))
            {
                object? x = Read(item, s.XName);
                string label = category ? Convert.ToString(x, culture) ?? "" : LabelX(xAxis, ToNumber(x) ?? 0);
                if (category && !categories.Contains(label)) categories.Add(label);
                double pos = category ? categories.IndexOf(label) : ToNumber(x) ?? 0;
                double? y = ToNumber(Read(item, s.YName));
                double y0 = 0, y1 = y ?? 0;
                if (s.Type is ChartSeriesType.StackingColumn or ChartSeriesType.StackingArea)
                {
                    var key = (s.Type == ChartSeriesType.StackingColumn, AxisOf(s), pos);
                    y0 = stacks.GetValueOrDefault(key);
                    y1 = stacks[key] = y0 + (y ?? 0);
                }
                else if (!IsFilled(s)) y0 = y1;
                points.Add(new Point(s, pos, y, y0, y1, label));
            }
        }

        // Layout: the plot stretches to the chart's width (PW units across, drawn without distortion of lines),
        // the y axes keep fixed widths left and right of it, the x labels sit below it at their share of the width.
        double top = 10, plotHeight = height - 40;
        bool opposed = extraAxes.Any(a => a.OpposedPosition);
        double leftWidth = 50 + (yAxis.Title is null ? 0 : 20);
        double rightWidth = opposed ? 50 + (extraAxes.Any(a => a.OpposedPosition && a.Title is not null) ? 20 : 0) : 20;
        // The x range always comes from the data, so the x axis Minimum and Maximum are ignored
        // here, while Syncfusion honours them.
        double minPos = points.Count > 0 ? points.Min(p => p.Pos) : 0, maxPos = points.Count > 0 ? points.Max(p => p.Pos) : 1;
        int slots = category ? Math.Max(categories.Count, 1) : Math.Max(points.Select(p => p.Pos).Distinct().Count(), 1);
        double slot = PW / slots;
        double X(double pos) => category ? (pos + 0.5) * slot
            : maxPos > minPos ? (pos - minPos) / (maxPos - minPos) * PW : PW / 2;
        var scales = new Dictionary<ChartAxis, Scale>();
        foreach (ChartAxis axis in extraAxes.Prepend(yAxis))
        {
            var values = points.Where(p => AxisOf(p.Series) == axis && p.Y is not null)
                .SelectMany(p => IsFilled(p.Series) ? new[] { p.Y0, p.Y1 } : [p.Y1]).ToList();
            scales[axis] = ScaleOf(axis, values);
        }
        double Y(ChartAxis axis, double value)
        {
            Scale scale = scales[axis];
            return plotHeight - (value - scale.Min) / (scale.Max - scale.Min) * plotHeight;
        }

        StringBuilder leftSvg = new(), rightSvg = new(), plot = new(), below = new();
        if (Child<ChartArea>()?.Child<ChartAreaBorder>() is { Width: > 0 } border)
        {
            plot.Append($"<rect width=\"{F(PW)}\" height=\"{F(plotHeight)}\" fill=\"none\" stroke=\"{border.Color ?? LineColor}\" stroke-width=\"{F(border.Width!.Value)}\" vector-effect=\"non-scaling-stroke\"/>");
        }

        // Y axes: grid lines across the plot; line, ticks, labels and title beside it (opposed ones right).
        foreach (ChartAxis axis in extraAxes.Prepend(yAxis))
        {
            Scale scale = scales[axis];
            StringBuilder side = axis.OpposedPosition ? rightSvg : leftSvg;
            // All axes on one side share this edge, so two axes there are drawn on top of each
            // other, while Syncfusion places them next to each other.
            double edge = axis.OpposedPosition ? 0 : leftWidth, outward = axis.OpposedPosition ? 1 : -1;
            for (double v = scale.Min; v <= scale.Max + scale.Step / 1000; v += scale.Step)
            {
                double y = Y(axis, v);
                Line(plot, axis.Child<ChartAxisMajorGridLines>(), "0", F(y), F(PW), F(y));
                Line(side, axis.Child<ChartAxisMajorTickLines>(), F(edge), F(top + y), F(edge + 5 * outward), F(top + y));
                Text(side, axis.Child<ChartAxisLabelStyle>(), F(edge + 8 * outward), top + y + 4, axis.OpposedPosition ? "start" : "end", LabelY(axis, v));
            }
            Line(side, axis.Child<ChartAxisLineStyle>(), F(edge), F(top), F(edge), F(top + plotHeight));
            if (axis.Title is { } title)
            {
                double x = axis.OpposedPosition ? rightWidth - 8 : 14, y = top + plotHeight / 2;
                side.Append($"<g transform=\"rotate(-90 {F(x)} {F(y)})\">");
                Text(side, axis.Child<ChartAxisTitleStyle>(), F(x), y, "middle", title);
                side.Append("</g>");
            }
        }

        // X axis: line, ticks and labels; overlapping labels hidden, edge labels shifted inside, when asked
        // (judged on a plot of NominalWidth pixels).
        Line(plot, xAxis.Child<ChartAxisLineStyle>(), "0", F(plotHeight), F(PW), F(plotHeight));
        IEnumerable<(double Pos, string Label)> ticks = category
            ? categories.Select((c, i) => ((double)i, c))
            : XTicks(xAxis, minPos, maxPos).Select(t => (t, LabelX(xAxis, t)));
        // Overlap and edge shifting are judged on a fixed width and an estimated label length,
        // while Syncfusion measures the rendered text, so the labels hidden or shifted can differ.
        double lastEnd = double.NegativeInfinity, scaleX = NominalWidth / PW;
        ChartAxisLabelStyle? xLabels = xAxis.Child<ChartAxisLabelStyle>();
        foreach ((double pos, string label) in ticks)
        {
            double x = X(pos), px = x * scaleX, half = label.Length * Size(xLabels) * 0.3;
            string at = Share(x), anchor = "middle";
            Line(plot, xAxis.Child<ChartAxisMajorGridLines>(), F(x), "0", F(x), F(plotHeight));
            Line(below, xAxis.Child<ChartAxisMajorTickLines>(), at, F(top + plotHeight), at, F(top + plotHeight + 5));
            if (xAxis.EdgeLabelPlacement == EdgeLabelPlacement.Shift && px - half < 0) (at, anchor, px) = ("0", "start", half);
            else if (xAxis.EdgeLabelPlacement == EdgeLabelPlacement.Shift && px + half > NominalWidth) (at, anchor, px) = ("100%", "end", NominalWidth - half);
            if (xAxis.LabelIntersectAction == LabelIntersectAction.Hide && px - half < lastEnd + 4) continue;
            Text(below, xLabels, at, top + plotHeight + 18, anchor, label);
            lastEnd = px + half;
        }

        // Series, in their order.
        var columnSlots = all.Where(s => s.Type is ChartSeriesType.Column or ChartSeriesType.StackingColumn)
            .Select(s => s.Type == ChartSeriesType.StackingColumn ? null : s).Distinct().ToList();
        foreach (ChartSeries s in all)
        {
            ChartAxis axis = AxisOf(s);
            List<Point> own = points.Where(p => p.Series == s).ToList();
            // A series without Fill takes the text colour here, while Syncfusion gives each such
            // series its own colour from the theme's palette.
            string fill = s.Fill ?? TextColor;
            if (s.Type is ChartSeriesType.Column or ChartSeriesType.StackingColumn)
            {
                double group = slot * s.ColumnWidth, bar = group / Math.Max(columnSlots.Count, 1);
                int index = columnSlots.IndexOf(s.Type == ChartSeriesType.StackingColumn ? null : s);
                ChartCornerRadius? corner = s.Child<ChartCornerRadius>();
                foreach (Point p in own.Where(p => p.Y is not null))
                {
                    double x = X(p.Pos) - group / 2 + index * bar + bar * s.ColumnSpacing / 2, width = bar * (1 - s.ColumnSpacing);
                    double y = Y(axis, Math.Max(p.Y0, p.Y1)), barHeight = Math.Abs(Y(axis, p.Y0) - Y(axis, p.Y1));
                    double r1 = Math.Min(corner?.TopLeft ?? 0, Math.Min(width * scaleX / 2, barHeight)), r2 = Math.Min(corner?.TopRight ?? 0, Math.Min(width * scaleX / 2, barHeight));
                    plot.Append($"<path d=\"M{F(x)},{F(y + barHeight)}V{F(y + r1)}Q{F(x)},{F(y)} {F(x + r1 / scaleX)},{F(y)}H{F(x + width - r2 / scaleX)}" +
                        $"Q{F(x + width)},{F(y)} {F(x + width)},{F(y + r2)}V{F(y + barHeight)}Z\" fill=\"{fill}\" fill-opacity=\"{F(s.Opacity)}\"/>");
                }
                continue;
            }
            foreach (List<Point> run in Runs(own))
            {
                var line = new List<(double, double)>();
                foreach (Point p in run)
                {
                    if (s.Type == ChartSeriesType.StepLine && line.Count > 0) line.Add((X(p.Pos), line[^1].Item2));
                    line.Add((X(p.Pos), Y(axis, p.Y1)));
                }
                if (IsFilled(s))
                {
                    var outline = line.Concat(run.AsEnumerable().Reverse().Select(p => (X(p.Pos), Y(axis, p.Y0))));
                    ChartSeriesBorder? edge = s.Child<ChartSeriesBorder>();
                    plot.Append($"<polygon points=\"{Points(outline)}\" fill=\"{fill}\" fill-opacity=\"{F(s.Opacity)}\"/>");
                    if (edge is { Width: > 0 }) plot.Append($"<polyline points=\"{Points(line)}\" fill=\"none\" stroke=\"{edge.Color ?? fill}\" stroke-width=\"{F(edge.Width.Value)}\" vector-effect=\"non-scaling-stroke\"/>");
                }
                else
                {
                    plot.Append($"<polyline points=\"{Points(line)}\" fill=\"none\" stroke=\"{fill}\" stroke-width=\"{F(s.Width)}\" " +
                        $"stroke-opacity=\"{F(s.Opacity)}\" stroke-dasharray=\"{WebUtility.HtmlEncode(s.DashArray ?? "none")}\" vector-effect=\"non-scaling-stroke\"/>");
                }
            }
            if (s.Child<ChartMarker>() is { Visible: true } marker)
            {
                foreach (Point p in own.Where(p => p.Y is not null))
                {
                    string x = F(X(p.Pos)), y = F(Y(axis, p.Y1));
                    // Markers here are always round dots as wide as the larger of Width and
                    // Height, while Syncfusion draws them Width by Height and offers other shapes.
                    plot.Append($"<line x1=\"{x}\" y1=\"{y}\" x2=\"{x}\" y2=\"{y}\" stroke=\"{marker.Fill ?? fill}\" " +
                        $"stroke-width=\"{F(Math.Max(marker.Width, marker.Height))}\" stroke-linecap=\"round\" vector-effect=\"non-scaling-stroke\"/>");
                }
            }
        }

        // Tooltip: a hover area per x position naming every series' value there.
        if (Child<ChartTooltipSettings>() is { Enable: true } tooltip)
        {
            List<IGrouping<double, Point>> spots = points.Where(p => p.Y is not null).GroupBy(p => p.Pos).OrderBy(g => g.Key).ToList();
            for (int i = 0; i < spots.Count; i++)
            {
                double x = X(spots[i].Key);
                double from = i == 0 ? 0 : (X(spots[i - 1].Key) + x) / 2, to = i == spots.Count - 1 ? PW : (X(spots[i + 1].Key) + x) / 2;
                // Without Shared, the tooltip names the first series at this x wherever the
                // pointer is, while Syncfusion names the series of the hovered point.
                IEnumerable<Point> shown = tooltip.Shared ? spots[i] : spots[i].Take(1);
                string text = spots[i].First().Label + string.Concat(shown.Select(p => "\n" + TooltipLine(tooltip, p, AxisOf(p.Series))));
                // The tooltip is the browser's own title text, not Syncfusion's styled tooltip
                // box.
                plot.Append($"<rect x=\"{F(from)}\" width=\"{F(Math.Max(to - from, 1))}\" height=\"{F(plotHeight)}\" fill=\"transparent\"><title>{WebUtility.HtmlEncode(text)}</title></rect>");
            }
        }

        string tall = F(height);
        return $"<div class=\"e-chart-svg\" role=\"img\" style=\"display:flex;height:{tall}px\">" +
            $"<svg width=\"{F(leftWidth)}\" height=\"{tall}\" style=\"flex:none;overflow:visible\">{leftSvg}</svg>" +
            $"<svg height=\"{tall}\" style=\"flex:1 1 0;min-width:0;overflow:visible\">" +
            $"<svg y=\"{F(top)}\" width=\"100%\" height=\"{F(plotHeight)}\" viewBox=\"0 0 {F(PW)} {F(plotHeight)}\" preserveAspectRatio=\"none\" overflow=\"visible\">{plot}</svg>{below}</svg>" +
            $"<svg width=\"{F(rightWidth)}\" height=\"{tall}\" style=\"flex:none;overflow:visible\">{rightSvg}</svg></div>";
    }

    private static bool IsFilled(ChartSeries s) => s.Type is ChartSeriesType.Column or ChartSeriesType.StackingColumn
        or ChartSeriesType.Area or ChartSeriesType.StackingArea;

    /// <summary>Runs of consecutive points with a value: a missing value breaks a line or area.</summary>
    private static IEnumerable<List<Point>> Runs(List<Point> points)
    {
        var run = new List<Point>();
        foreach (Point p in points)
        {
            if (p.Y is not null) { run.Add(p); continue; }
            if (run.Count > 0) yield return run;
            run = [];
        }
        if (run.Count > 0) yield return run;
    }

    private static string TooltipLine(ChartTooltipSettings tooltip, Point p, ChartAxis axis)
    {
        string y = LabelY(axis, p.Y!.Value);
        // Tags in Format are stripped because a title shows only plain text, while Syncfusion
        // renders them as formatting in its tooltip.
        return tooltip.Format is { } format
            ? Regex.Replace(format.Replace("${series.name}", p.Series.Name).Replace("${point.x}", p.Label).Replace("${point.y}", y), "<[^>]*>", "")
            : $"{p.Series.Name}: {y}";
    }

    private static Scale ScaleOf(ChartAxis axis, List<double> values)
    {
        double? fixedMin = ToNumber(axis.Minimum), fixedMax = ToNumber(axis.Maximum);
        double min = fixedMin ?? (values.Count > 0 ? values.Min() : 0), max = fixedMax ?? (values.Count > 0 ? values.Max() : 1);
        if (max <= min) max = min + 1;
        double step = axis.Interval is > 0 and var interval ? interval : NiceStep((max - min) / 5);
        return new Scale(fixedMin ?? Math.Floor(min / step) * step, fixedMax ?? Math.Ceiling(max / step) * step, step);
    }

    private static double NiceStep(double raw)
    {
        double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
        return new[] { 1, 2, 2.5, 5, 10 }.Select(f => f * magnitude).First(s => s >= raw);
    }

    /// <summary>X ticks of a date axis: month starts (every January for long spans unless Months is asked); else nice numbers.</summary>
    private static IEnumerable<double> XTicks(ChartAxis axis, double min, double max)
    {
        if (axis.ValueType != ValueType.DateTime)
        {
            // The axis Interval is ignored on the x axis here, while Syncfusion spaces x ticks by
            // it when it is set.
            double step = NiceStep(Math.Max(max - min, 1) / 5);
            for (double v = Math.Ceiling(min / step) * step; v <= max; v += step) yield return v;
            yield break;
        }
        DateTime first = DateTime.FromOADate(min), last = DateTime.FromOADate(max);
        // Date ticks are only monthly or yearly here, while Syncfusion's Auto also picks days,
        // hours and finer steps, and its IntervalType has those further values.
        int months = axis.IntervalType == IntervalType.Auto && (last - first).TotalDays > 3 * 365 ? 12 : 1;
        var tick = new DateTime(first.Year, months == 12 ? 1 : first.Month, 1);
        for (; tick <= last; tick = tick.AddMonths(months))
        {
            if (tick >= first) yield return tick.ToOADate();
        }
    }

    private static string LabelX(ChartAxis axis, double value) => axis.ValueType == ValueType.DateTime
        ? DateTime.FromOADate(value).ToString(axis.LabelFormat ?? "d", CultureInfo.CurrentCulture)
        : LabelY(axis, value);

    private static string LabelY(ChartAxis axis, double value) => axis.LabelFormat is { } format && format.Contains("{value}")
        ? format.Replace("{value}", value.ToString("#,0.##", CultureInfo.CurrentCulture))
        : value.ToString(axis.LabelFormat ?? "#,0.##", CultureInfo.CurrentCulture);

    private void Line(StringBuilder svg, ChartStyleBase? style, string x1, string y1, string x2, string y2)
    {
        double w = style?.Width ?? 1;
        if (w <= 0) return;
        svg.Append($"<line x1=\"{x1}\" y1=\"{y1}\" x2=\"{x2}\" y2=\"{y2}\" stroke=\"{style?.Color ?? LineColor}\" stroke-width=\"{F(w)}\" vector-effect=\"non-scaling-stroke\"/>");
    }

    private void Text(StringBuilder svg, ChartStyleBase? style, string x, double y, string anchor, string text) =>
        svg.Append($"<text x=\"{x}\" y=\"{F(y)}\" text-anchor=\"{anchor}\" fill=\"{style?.Color ?? TextColor}\" font-size=\"{F(Size(style))}\">{WebUtility.HtmlEncode(text)}</text>");

    private static double Size(ChartStyleBase? style) =>
        double.TryParse(style?.Size?.Replace("px", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out double size) ? size : 12;

    private static double? ToNumber(object? value) => value switch
    {
        DateTime date => date.ToOADate(),
        IConvertible number and not string => Convert.ToDouble(number, CultureInfo.InvariantCulture),
        _ => null
    };

    private static string Points(IEnumerable<(double X, double Y)> points) => string.Join(" ", points.Select(p => $"{F(p.X)},{F(p.Y)}"));

    /// <summary>An x position in drawing units as a share of the plot width.</summary>
    private static string Share(double x) => F(x / PW * 100) + "%";

    private static string F(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);
}

public class ChartSeriesCollection : SfPart
{
}

public class ChartSeries : SfPart
{
    [Parameter] public IEnumerable? DataSource { get; set; }
    [Parameter] public string? XName { get; set; }
    [Parameter] public string? YName { get; set; }
    [Parameter] public string? Name { get; set; }
    [Parameter] public string? YAxisName { get; set; }
    [Parameter] public ChartSeriesType Type { get; set; }
    [Parameter] public string? Fill { get; set; }
    [Parameter] public double Width { get; set; } = 1;
    [Parameter] public double Opacity { get; set; } = 1;
    [Parameter] public double ColumnWidth { get; set; } = 0.7;
    [Parameter] public double ColumnSpacing { get; set; }
    [Parameter] public string? DashArray { get; set; }
}

public class ChartMarker : SfPart
{
    [Parameter] public bool Visible { get; set; }
    [Parameter] public double Width { get; set; } = 5;
    [Parameter] public double Height { get; set; } = 5;
    [Parameter] public string? Fill { get; set; }
}

public class ChartCornerRadius : SfPart
{
    /// <summary>
    /// Only the top corners can be set here, while Syncfusion's corner radius also has bottom ones.
    /// </summary>
    [Parameter] public double TopLeft { get; set; }
    [Parameter] public double TopRight { get; set; }
}

/// <summary>An axis; the primary x and y axes are ChartPrimaryXAxis and ChartPrimaryYAxis, further y axes go in ChartAxes.</summary>
public class ChartAxis : SfPart
{
    [Parameter] public string? Name { get; set; }
    [Parameter] public ValueType ValueType { get; set; }
    [Parameter] public string? LabelFormat { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public object? Minimum { get; set; }
    [Parameter] public object? Maximum { get; set; }
    [Parameter] public double? Interval { get; set; }
    [Parameter] public IntervalType IntervalType { get; set; }
    [Parameter] public LabelIntersectAction LabelIntersectAction { get; set; }
    [Parameter] public EdgeLabelPlacement EdgeLabelPlacement { get; set; }
    [Parameter] public bool OpposedPosition { get; set; }
}

public class ChartPrimaryXAxis : ChartAxis
{
}

public class ChartPrimaryYAxis : ChartAxis
{
}

public class ChartAxes : SfPart
{
}

public class ChartArea : SfPart
{
}

/// <summary>Colour, line width and font size of a chart element; a width of 0 leaves a line out.</summary>
public abstract class ChartStyleBase : SfPart
{
    [Parameter] public string? Color { get; set; }
    [Parameter] public double? Width { get; set; }
    [Parameter] public string? Size { get; set; }
}

public class ChartAreaBorder : ChartStyleBase
{
}

public class ChartAxisMajorGridLines : ChartStyleBase
{
}

public class ChartAxisMajorTickLines : ChartStyleBase
{
}

public class ChartAxisLineStyle : ChartStyleBase
{
}

public class ChartAxisLabelStyle : ChartStyleBase
{
}

public class ChartAxisTitleStyle : ChartStyleBase
{
}

public class ChartLegendTextStyle : ChartStyleBase
{
}

public class ChartSeriesBorder : ChartStyleBase
{
}

public class ChartTooltipSettings : SfPart
{
    [Parameter] public bool Enable { get; set; }
    [Parameter] public bool Shared { get; set; }
    [Parameter] public string? Format { get; set; }
}

public class ChartLegendSettings : SfPart
{
    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public LegendPosition Position { get; set; }
}

/// <summary>
/// Fewer values than Syncfusion's enum, which also has a logarithmic axis, among others.
/// </summary>
public enum ValueType { Double, Category, DateTime }

/// <summary>
/// Only these series types exist here, while Syncfusion has many more, such as bar and scatter.
/// </summary>
public enum ChartSeriesType { Line, Column, StackingColumn, Area, StackingArea, Spline, StepLine }

public enum IntervalType { Auto, Months }

/// <summary>
/// Syncfusion also offers trimming, wrapping and rotating labels; only hiding exists here.
/// </summary>
public enum LabelIntersectAction { None, Hide }

/// <summary>
/// Syncfusion also has Hide for edge labels, which is missing here.
/// </summary>
public enum EdgeLabelPlacement { None, Shift }

/// <summary>Where the legend stands: Top above the chart, otherwise below it.</summary>
public enum LegendPosition { Auto, Top }
