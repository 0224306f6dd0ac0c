/*
 * Builds an analysis page from one DashboardData fetched from CalculationService. Monthly
 * summaries and period results are narrowed to either the last twelve months or the whole series
 * and drawn as five Syncfusion charts, followed by a yearly comparison over all years.
 * OnInitializedAsync loads the data and calls SetRange, which fills _months and _periods;
 * BuildRenderTree reads only those lists, through MonthSeries and PeriodSeries, plus _data.Years.
 * The two header buttons call SetRange again, and the page then re-renders with the new selection.
 * While _data is null only the header and a loading note appear, and without months an empty-state
 * card replaces the rest.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dalrerix.Core.Calculation;
using Dalrerix.Core.Services;
using Dalrerix.Shared.Components;
using Dalrerix.Shared.Services;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.Grids;
using TextAlign = Syncfusion.Blazor.Grids.TextAlign;
using ValueType = Syncfusion.Blazor.Charts.ValueType;

namespace Dalrerix.Shared.Pages;

/// <summary>
/// Auswertung je Kalendermonat, wahlweise für die letzten zwölf Monate oder den gesamten Zeitraum,
/// ergänzt um einen Jahresvergleich.
/// </summary>
[Route("/analysis")]
public class Analysis : ComponentBase
{
    /// <summary>
    /// If the awaited call does not complete at once, Blazor renders while it is pending. That
    /// first BuildRenderTree pass sees _data as null and shows the loading note; the full page
    /// follows once the data and the filtered lists are in place.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // SetRange must run after this assignment because it dereferences _data. Only a series of
        // more than twelve months selects Range.Year: with 13 monthly entries the oldest one is
        // cut off. With exactly 12, the whole series already is twelve months, so Range.All is
        // chosen and the Gesamt button shows as active.
        _data = await Calculation.GetDashboardAsync();

        // Standardbereich: die letzten zwölf Monate; bei kürzerer Reihe die ganze.
        SetRange(_data.Months.Count > 12 ? Range.Year : Range.All);
    }

    /// <summary>
    /// Filled by dependency injection before OnInitializedAsync runs; the null! initializer only
    /// silences the nullable warning until then.
    /// </summary>
    [Inject] private CalculationService Calculation { get; set; } = null!;

    /// <summary>
    /// Theme values cascaded from an ancestor; without one the page uses UiTheme.Light. Every chart
    /// takes its chart theme and colours from it and is keyed on it in BuildRenderTree.
    /// </summary>
    [CascadingParameter]
    public UiTheme Ui { get; set; } = UiTheme.Light;

    /// <summary>
    /// Null until OnInitializedAsync has fetched the data; BuildRenderTree treats null as the
    /// loading state and returns before reading any other field.
    /// </summary>
    private DashboardData? _data;
    /// <summary>
    /// Selected range, compared in BuildRenderTree to give the active button e-primary and the
    /// other e-outline. Until the first SetRange call it holds the enum's default value, Year.
    /// </summary>
    private Range _range;
    /// <summary>
    /// Months of _data inside the selected range, rebuilt as a new list by each SetRange call;
    /// source of all category-axis charts and of the empty-state check.
    /// </summary>
    private List<MonthSummary> _months = [];
    /// <summary>
    /// Periods of _data on or after the same cutoff as _months; feeds the two date-axis charts
    /// through PeriodSeries.
    /// </summary>
    private List<PeriodResult> _periods = [];

    /// <summary>
    /// Rebuilds both filtered lists from the unfiltered collections in _data, so switching back and
    /// forth between ranges loses nothing. It uses _data with the null-forgiving operator and
    /// therefore needs the data loaded first.
    /// </summary>
    private void SetRange(Range range)
    {
        _range = range;
        // For Range.Year the cutoff is the newest month's Start minus eleven months, so the newest
        // month and the eleven before it pass the >= test when Starts are a month apart: of 30
        // such months, the last 12 remain. The Count check keeps [^1] from throwing on an empty
        // list; in that case, as for Range.All, the cutoff is DateTime.MinValue and nothing is
        // dropped.
        DateTime from = range == Range.Year && _data!.Months.Count > 0
            ? _data.Months[^1].Start.AddMonths(-11) : DateTime.MinValue;
        // ToList materialises the result once, so the many MonthSeries calls during a render
        // enumerate a fixed list instead of re-running the filter.
        _months = _data!.Months.Where(m => m.Start >= from).ToList();
        // Periods are cut by their own Date against the month cutoff, so a period dated before the
        // first shown month's Start is left out.
        _periods = _data.Periods.Where(p => p.Date >= from).ToList();
    }

    /// <summary>
    /// Builds one category point per filtered month, labelled with the month's Start formatted as
    /// MMM yy under Format.German, with the value chosen by the selector from that month's Totals.
    /// The selector may return null, as the per-day euro series does for a month without days. Each
    /// call allocates a new list, and every category series calls it on every render.
    /// </summary>
    private List<CategoryPoint> MonthSeries(Func<PeriodTotals, decimal?> value) =>
        _months.Select(m => CategoryPoint.Of(m.Start.ToString("MMM yy", Format.German),
            value(m.Totals))).ToList();

    /// <summary>
    /// Counterpart of MonthSeries for period results, but the x value is the period's Date itself,
    /// which the DateTime axes of the savings and price charts place on a time scale.
    /// </summary>
    private List<ChartPoint> PeriodSeries(Func<PeriodResult, decimal?> value) =>
        _periods.Select(p => ChartPoint.Of(p.Date, value(p))).ToList();

    /// <summary>
    /// Builds the markup by hand: every Open and Close must balance, and each sequence number is a
    /// fixed constant tied to its position so that Blazor's diff can match frames between renders.
    /// Order is header, then either the loading note, the empty state, or the stack of charts that
    /// also holds the yearly comparison.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser document title to the text given as its child content.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(2, "Analyse – Dalrerix")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        // The header with both range buttons is emitted before the loading and empty checks, so it
        // is present in every state of the page.
        builder.OpenComponent<PageHead>(4);
        builder.AddComponentParameter(5, "Title", "Analyse");
        builder.AddComponentParameter(6, "Eyebrow", "Auswertung je Kalendermonat");
        builder.AddComponentParameter(7, "ActionsOnMobile", true);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(head =>
        {
            head.OpenComponent<SfButton>(9);
            // The button whose range equals _range gets e-primary and the other e-outline; after
            // clicking Gesamt, _range is All and only that button shows as primary.
            head.AddComponentParameter(10, "CssClass", _range == Range.Year ? "e-primary" : "e-outline");
            // The callback is created with this page as receiver, so after SetRange swaps the
            // lists the page re-renders and every chart receives freshly built data sources.
            head.AddComponentParameter(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetRange(Range.Year)));
            head.AddAttribute(12, "ChildContent", (RenderFragment)(label => label.AddContent(13, "12 Monate")));
            head.CloseComponent();
            head.AddMarkupContent(14, "\n    ");
            head.OpenComponent<SfButton>(15);
            head.AddComponentParameter(16, "CssClass", _range == Range.All ? "e-primary" : "e-outline");
            head.AddComponentParameter(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetRange(Range.All)));
            head.AddAttribute(18, "ChildContent", (RenderFragment)(label => label.AddContent(19, "Gesamt")));
            head.CloseComponent();
        }));
        builder.CloseComponent();

        // Loading state: returning early keeps all code below from dereferencing _data or reading
        // lists that SetRange has not filled yet.
        if (_data == null)
        {
            builder.AddMarkupContent(20, "<div class=\"loading\">Daten werden geladen …</div>");
            return;
        }

        // Empty state: Range.Year always keeps at least the newest month and Range.All keeps all,
        // so _months is empty only when _data.Months is empty. Returning here also skips the
        // yearly comparison, even if _data.Years has entries.
        if (_months.Count == 0)
        {
            builder.OpenElement(21, "section");
            builder.AddAttribute(22, "class", "card empty");
            builder.OpenComponent<Icon>(23);
            builder.AddComponentParameter(24, "Name", "chart");
            builder.AddComponentParameter(25, "Size", 48);
            builder.CloseComponent();
            builder.AddMarkupContent(26, "\n        ");
            builder.AddMarkupContent(27, "<h2>Noch keine Auswertung</h2>\n        ");
            builder.AddMarkupContent(28, "<p class=\"muted\">Für die Analyse werden mindestens zwei Ablesungen benötigt.</p>");
            builder.CloseElement();
            return;
        }

        // Outer wrapper for every section below, including the yearly comparison; it is closed
        // only at the very end of the method.
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "stack");

        // Energie je Monat
        builder.OpenElement(31, "section");
        builder.AddAttribute(32, "class", "card chart-host");
        // The subtitle states the relation the stacked columns below depict: self-consumption plus
        // export per month.
        builder.AddMarkupContent(33, "<div class=\"section-head\"><h2 class=\"section-label\">Energie je Monat</h2>\n                <span class=\"muted\">Produktion = Eigenverbrauch + Einspeisung</span></div>\n            ");
        builder.OpenComponent<SfChart>(34);
        // The chart theme here and the colours further down come from Ui, so a theme change needs
        // the chart rebuilt; see the SetKey call after this chart's content.
        builder.AddComponentParameter(35, "Theme", Ui.ChartTheme);
        builder.AddComponentParameter(36, "Height", "340px");
        builder.AddComponentParameter(37, "Background", "transparent");
        builder.AddAttribute(38, "ChildContent", (RenderFragment)(chart =>
        {
            chart.OpenComponent<ChartArea>(39);
            chart.AddAttribute(40, "ChildContent", (RenderFragment)(area =>
            {
                area.OpenComponent<ChartAreaBorder>(41);
                // A border width of 0 removes the frame around the plot area; each chart on the
                // page does the same.
                area.AddComponentParameter(42, "Width", 0d);
                area.CloseComponent();
            }));
            chart.CloseComponent();
            chart.AddMarkupContent(43, "\n                ");
            chart.OpenComponent<ChartPrimaryXAxis>(44);
            // Category axis: the x values are the MMM yy strings from MonthSeries, placed in list
            // order, and Hide drops labels that would overlap, as happens with long Range.All
            // series.
            chart.AddComponentParameter(45, "ValueType", ValueType.Category);
            chart.AddComponentParameter(46, "LabelIntersectAction", LabelIntersectAction.Hide);
            chart.AddAttribute(47, "ChildContent", (RenderFragment)(axis =>
            {
                axis.OpenComponent<ChartAxisMajorGridLines>(48);
                axis.AddComponentParameter(49, "Width", 0d);
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisLabelStyle>(50);
                axis.AddComponentParameter(51, "Color", Ui.Text);
                axis.AddComponentParameter(52, "Size", "12px");
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisLineStyle>(53);
                axis.AddComponentParameter(54, "Color", Ui.GridLine);
                axis.CloseComponent();
            }));
            chart.CloseComponent();
            chart.AddMarkupContent(55, "\n                ");
            chart.OpenComponent<ChartPrimaryYAxis>(56);
            // N0 prints the kWh ticks as whole numbers.
            chart.AddComponentParameter(57, "LabelFormat", "N0");
            chart.AddComponentParameter(58, "Title", "kWh");
            chart.AddAttribute(59, "ChildContent", (RenderFragment)(axis =>
            {
                axis.OpenComponent<ChartAxisMajorGridLines>(60);
                axis.AddComponentParameter(61, "Color", Ui.GridLine);
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisLineStyle>(62);
                axis.AddComponentParameter(63, "Width", 0d);
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisMajorTickLines>(64);
                axis.AddComponentParameter(65, "Width", 0d);
                axis.CloseComponent();
                axis.AddMarkupContent(66, "\n                    ");
                axis.OpenComponent<ChartAxisLabelStyle>(67);
                axis.AddComponentParameter(68, "Color", Ui.Text);
                axis.AddComponentParameter(69, "Size", "12px");
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisTitleStyle>(70);
                axis.AddComponentParameter(71, "Color", Ui.Text);
                axis.AddComponentParameter(72, "Size", "12px");
                axis.CloseComponent();
            }));
            chart.CloseComponent();
            chart.AddMarkupContent(73, "\n                ");
            chart.OpenComponent<ChartSeriesCollection>(74);
            chart.AddAttribute(75, "ChildContent", (RenderFragment)(series =>
            {
                series.OpenComponent<ChartSeries>(76);
                // Self-consumption is the first stacking series, so it forms the bottom segment of
                // each month's column.
                series.AddComponentParameter(77, "DataSource", MonthSeries(t => t.SelfConsumption));
                series.AddComponentParameter(78, "XName", "X");
                series.AddComponentParameter(79, "YName", "Y");
                series.AddComponentParameter(80, "Name", "Eigenverbrauch");
                series.AddComponentParameter(81, "Type", ChartSeriesType.StackingColumn);
                series.AddComponentParameter(82, "Fill", Ui.Green);
                series.AddComponentParameter(83, "ColumnWidth", 0.7);
                series.CloseComponent();
                series.AddMarkupContent(84, "\n                    ");
                series.OpenComponent<ChartSeries>(85);
                // Export stacks on top of self-consumption, so the column height for a month is
                // the sum of both; 120 kWh self-consumed plus 280 kWh exported gives a 400 kWh
                // column.
                series.AddComponentParameter(86, "DataSource", MonthSeries(t => t.GridExport));
                series.AddComponentParameter(87, "XName", "X");
                series.AddComponentParameter(88, "YName", "Y");
                series.AddComponentParameter(89, "Name", "Einspeisung");
                series.AddComponentParameter(90, "Type", ChartSeriesType.StackingColumn);
                series.AddComponentParameter(91, "Fill", Ui.Navy);
                series.AddComponentParameter(92, "ColumnWidth", 0.7);
                // Only this upper stack segment gets rounded top corners, which rounds the top of
                // the whole column; the lower segment keeps square corners where it meets this
                // one.
                series.AddAttribute(93, "ChildContent", (RenderFragment)(inner =>
                {
                    inner.OpenComponent<ChartCornerRadius>(94);
                    inner.AddComponentParameter(95, "TopLeft", 4d);
                    inner.AddComponentParameter(96, "TopRight", 4d);
                    inner.CloseComponent();
                }));
                series.CloseComponent();
                series.AddMarkupContent(97, "\n                    ");
                series.OpenComponent<ChartSeries>(98);
                // Grid import is a plain Line, not a stacking type, so it is drawn against the
                // same kWh axis but not added onto the columns.
                series.AddComponentParameter(99, "DataSource", MonthSeries(t => t.GridImport));
                series.AddComponentParameter(100, "XName", "X");
                series.AddComponentParameter(101, "YName", "Y");
                series.AddComponentParameter(102, "Name", "Netzbezug");
                series.AddComponentParameter(103, "Type", ChartSeriesType.Line);
                series.AddComponentParameter(104, "Fill", Ui.Orange);
                series.AddComponentParameter(105, "Width", 2d);
                series.AddAttribute(106, "ChildContent", (RenderFragment)(inner =>
                {
                    inner.OpenComponent<ChartMarker>(107);
                    inner.AddComponentParameter(108, "Visible", true);
                    inner.AddComponentParameter(109, "Width", 6d);
                    inner.AddComponentParameter(110, "Height", 6d);
                    inner.AddComponentParameter(111, "Fill", Ui.Orange);
                    inner.CloseComponent();
                }));
                series.CloseComponent();
            }));
            chart.CloseComponent();
            chart.AddMarkupContent(112, "\n                ");
            chart.OpenComponent<ChartTooltipSettings>(113);
            chart.AddComponentParameter(114, "Enable", true);
            // Shared tooltips show the values of all series for the hovered month together, here
            // self-consumption, export and import.
            chart.AddComponentParameter(115, "Shared", true);
            chart.CloseComponent();
            chart.AddMarkupContent(116, "\n                ");
            chart.OpenComponent<ChartLegendSettings>(117);
            chart.AddComponentParameter(118, "Visible", true);
            chart.AddComponentParameter(119, "Position", LegendPosition.Top);
            chart.AddAttribute(120, "ChildContent", (RenderFragment)(legend =>
            {
                legend.OpenComponent<ChartLegendTextStyle>(121);
                legend.AddComponentParameter(122, "Color", Ui.Text);
                legend.AddComponentParameter(123, "Size", "13px");
                legend.CloseComponent();
            }));
            chart.CloseComponent();
        }));
        // The key is the Ui instance: when a different theme object cascades in, Blazor discards
        // this SfChart and creates a new one instead of updating its parameters in place, so the
        // chart theme and all colours are applied from scratch.
        builder.SetKey(Ui);
        builder.CloseComponent();
        // Closes the energy section; the chart component itself was closed just above.
        builder.CloseElement();
        builder.AddMarkupContent(124, "\n\n        ");

        // First two-column row: per-day yield on one side, autarky and self-consumption rates on
        // the other; closed after the second chart.
        builder.OpenElement(125, "div");
        builder.AddAttribute(126, "class", "grid-2");

        // Ertrag pro Tag
        builder.OpenElement(127, "section");
        builder.AddAttribute(128, "class", "card chart-host");
        builder.AddMarkupContent(129, "<div class=\"section-head\"><h2 class=\"section-label\">Ertrag pro Tag</h2>\n                    <span class=\"muted\">Ø je Monat</span></div>\n                ");
        builder.OpenComponent<SfChart>(130);
        builder.AddComponentParameter(131, "Theme", Ui.ChartTheme);
        builder.AddComponentParameter(132, "Height", "300px");
        builder.AddComponentParameter(133, "Background", "transparent");
        builder.AddAttribute(134, "ChildContent", (RenderFragment)(chart =>
        {
            chart.OpenComponent<ChartArea>(135);
            chart.AddAttribute(136, "ChildContent", (RenderFragment)(area =>
            {
                area.OpenComponent<ChartAreaBorder>(137);
                area.AddComponentParameter(138, "Width", 0d);
                area.CloseComponent();
            }));
            chart.CloseComponent();
            chart.AddMarkupContent(139, "\n                    ");
            chart.OpenComponent<ChartPrimaryXAxis>(140);
            chart.AddComponentParameter(141, "ValueType", ValueType.Category);
            chart.AddComponentParameter(142, "LabelIntersectAction", LabelIntersectAction.Hide);
            chart.AddAttribute(143, "ChildContent", (RenderFragment)(axis =>
            {
                axis.OpenComponent<ChartAxisMajorGridLines>(144);
                axis.AddComponentParameter(145, "Width", 0d);
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisLabelStyle>(146);
                axis.AddComponentParameter(147, "Color", Ui.Text);
                axis.AddComponentParameter(148, "Size", "12px");
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisLineStyle>(149);
                axis.AddComponentParameter(150, "Color", Ui.GridLine);
                axis.CloseComponent();
            }));
            chart.CloseComponent();
            chart.AddMarkupContent(151, "\n                    ");
            chart.OpenComponent<ChartPrimaryYAxis>(152);
            chart.AddComponentParameter(153, "LabelFormat", "N0");
            // kWh/Tag titles the primary axis; the euro series below is scaled on its own axis.
            chart.AddComponentParameter(154, "Title", "kWh/Tag");
            chart.AddAttribute(155, "ChildContent", (RenderFragment)(axis =>
            {
                axis.OpenComponent<ChartAxisMajorGridLines>(156);
                axis.AddComponentParameter(157, "Color", Ui.GridLine);
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisLineStyle>(158);
                axis.AddComponentParameter(159, "Width", 0d);
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisMajorTickLines>(160);
                axis.AddComponentParameter(161, "Width", 0d);
                axis.CloseComponent();
                axis.AddMarkupContent(162, "\n                        ");
                axis.OpenComponent<ChartAxisLabelStyle>(163);
                axis.AddComponentParameter(164, "Color", Ui.Text);
                axis.AddComponentParameter(165, "Size", "12px");
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisTitleStyle>(166);
                axis.AddComponentParameter(167, "Color", Ui.Text);
                axis.AddComponentParameter(168, "Size", "12px");
                axis.CloseComponent();
            }));
            chart.CloseComponent();
            chart.AddMarkupContent(169, "\n                    ");
            // ChartAxes adds a secondary y axis named euro, drawn on the opposite side because of
            // OpposedPosition, so kWh and euro per day share the x axis but not a scale.
            chart.OpenComponent<ChartAxes>(170);
            chart.AddAttribute(171, "ChildContent", (RenderFragment)(axes =>
            {
                axes.OpenComponent<ChartAxis>(172);
                axes.AddComponentParameter(173, "Name", "euro");
                axes.AddComponentParameter(174, "OpposedPosition", true);
                axes.AddComponentParameter(175, "LabelFormat", "N0");
                axes.AddComponentParameter(176, "Title", "€/Tag");
                axes.AddAttribute(177, "ChildContent", (RenderFragment)(axis =>
                {
                    axis.OpenComponent<ChartAxisMajorGridLines>(178);
                    // No grid lines on the secondary axis, so only the primary kWh axis draws
                    // horizontal lines and the two scales do not produce two sets of lines.
                    axis.AddComponentParameter(179, "Width", 0d);
                    axis.CloseComponent();
                    axis.OpenComponent<ChartAxisLineStyle>(180);
                    axis.AddComponentParameter(181, "Width", 0d);
                    axis.CloseComponent();
                    axis.OpenComponent<ChartAxisMajorTickLines>(182);
                    axis.AddComponentParameter(183, "Width", 0d);
                    axis.CloseComponent();
                    axis.AddMarkupContent(184, "\n                            ");
                    axis.OpenComponent<ChartAxisLabelStyle>(185);
                    axis.AddComponentParameter(186, "Color", Ui.Text);
                    axis.AddComponentParameter(187, "Size", "12px");
                    axis.CloseComponent();
                    axis.OpenComponent<ChartAxisTitleStyle>(188);
                    axis.AddComponentParameter(189, "Color", Ui.Text);
                    axis.AddComponentParameter(190, "Size", "12px");
                    axis.CloseComponent();
                }));
                axes.CloseComponent();
            }));
            chart.CloseComponent();
            chart.AddMarkupContent(191, "\n                    ");
            chart.OpenComponent<ChartSeriesCollection>(192);
            chart.AddAttribute(193, "ChildContent", (RenderFragment)(series =>
            {
                series.OpenComponent<ChartSeries>(194);
                // Per-day production is taken as already computed in the month totals, unlike the
                // euro series below.
                series.AddComponentParameter(195, "DataSource", MonthSeries(t => t.ProductionPerDay));
                series.AddComponentParameter(196, "XName", "X");
                series.AddComponentParameter(197, "YName", "Y");
                series.AddComponentParameter(198, "Name", "kWh pro Tag");
                series.AddComponentParameter(199, "Type", ChartSeriesType.Column);
                series.AddComponentParameter(200, "Fill", Ui.GreenSoft);
                series.AddComponentParameter(201, "ColumnWidth", 0.7);
                series.AddAttribute(202, "ChildContent", (RenderFragment)(inner =>
                {
                    inner.OpenComponent<ChartCornerRadius>(203);
                    inner.AddComponentParameter(204, "TopLeft", 4d);
                    inner.AddComponentParameter(205, "TopRight", 4d);
                    inner.CloseComponent();
                }));
                series.CloseComponent();
                series.AddMarkupContent(206, "\n                        ");
                series.OpenComponent<ChartSeries>(207);
                // Euro per day is computed here from the month's Benefit and Days; Benefit 45 over
                // 30 days gives 1.5. A month with Days 0 yields null instead of dividing by zero.
                series.AddComponentParameter(208, "DataSource", MonthSeries(t => t.Days > 0 ? t.Benefit / t.Days : null));
                series.AddComponentParameter(209, "XName", "X");
                series.AddComponentParameter(210, "YName", "Y");
                series.AddComponentParameter(211, "Name", "€ pro Tag");
                // YAxisName must match the Name given to the secondary axis above; through it this
                // series is scaled against euro, not against kWh/Tag.
                series.AddComponentParameter(212, "YAxisName", "euro");
                series.AddComponentParameter(213, "Type", ChartSeriesType.Spline);
                series.AddComponentParameter(214, "Fill", Ui.Green);
                series.AddComponentParameter(215, "Width", 2d);
                series.AddAttribute(216, "ChildContent", (RenderFragment)(inner =>
                {
                    inner.OpenComponent<ChartMarker>(217);
                    inner.AddComponentParameter(218, "Visible", true);
                    inner.AddComponentParameter(219, "Width", 6d);
                    inner.AddComponentParameter(220, "Height", 6d);
                    inner.AddComponentParameter(221, "Fill", Ui.Green);
                    inner.CloseComponent();
                }));
                series.CloseComponent();
            }));
            chart.CloseComponent();
            chart.AddMarkupContent(222, "\n                    ");
            chart.OpenComponent<ChartTooltipSettings>(223);
            chart.AddComponentParameter(224, "Enable", true);
            chart.AddComponentParameter(225, "Shared", true);
            chart.CloseComponent();
            chart.AddMarkupContent(226, "\n                    ");
            chart.OpenComponent<ChartLegendSettings>(227);
            chart.AddComponentParameter(228, "Visible", true);
            chart.AddComponentParameter(229, "Position", LegendPosition.Top);
            chart.AddAttribute(230, "ChildContent", (RenderFragment)(legend =>
            {
                legend.OpenComponent<ChartLegendTextStyle>(231);
                legend.AddComponentParameter(232, "Color", Ui.Text);
                legend.AddComponentParameter(233, "Size", "13px");
                legend.CloseComponent();
            }));
            chart.CloseComponent();
        }));
        // Keyed on Ui like the energy chart, so a theme switch recreates this chart as well.
        builder.SetKey(Ui);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(234, "\n\n            ");

        // Autarkie und Eigenverbrauch
        builder.OpenElement(235, "section");
        builder.AddAttribute(236, "class", "card chart-host");
        // Percent chart: both series are scaled from fractions by their selectors below to fit the
        // fixed 0 to 100 axis.
        builder.AddMarkupContent(237, "<div class=\"section-head\"><h2 class=\"section-label\">Autarkie und Eigenverbrauch</h2>\n                    <span class=\"muted\">in Prozent</span></div>\n                ");
        builder.OpenComponent<SfChart>(238);
        builder.AddComponentParameter(239, "Theme", Ui.ChartTheme);
        builder.AddComponentParameter(240, "Height", "300px");
        builder.AddComponentParameter(241, "Background", "transparent");
        builder.AddAttribute(242, "ChildContent", (RenderFragment)(chart =>
        {
            chart.OpenComponent<ChartArea>(243);
            chart.AddAttribute(244, "ChildContent", (RenderFragment)(area =>
            {
                area.OpenComponent<ChartAreaBorder>(245);
                area.AddComponentParameter(246, "Width", 0d);
                area.CloseComponent();
            }));
            chart.CloseComponent();
            chart.AddMarkupContent(247, "\n                    ");
            chart.OpenComponent<ChartPrimaryXAxis>(248);
            chart.AddComponentParameter(249, "ValueType", ValueType.Category);
            chart.AddComponentParameter(250, "LabelIntersectAction", LabelIntersectAction.Hide);
            chart.AddAttribute(251, "ChildContent", (RenderFragment)(axis =>
            {
                axis.OpenComponent<ChartAxisMajorGridLines>(252);
                axis.AddComponentParameter(253, "Width", 0d);
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisLabelStyle>(254);
                axis.AddComponentParameter(255, "Color", Ui.Text);
                axis.AddComponentParameter(256, "Size", "12px");
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisLineStyle>(257);
                axis.AddComponentParameter(258, "Color", Ui.GridLine);
                axis.CloseComponent();
            }));
            chart.CloseComponent();
            chart.AddMarkupContent(259, "\n                    ");
            chart.OpenComponent<ChartPrimaryYAxis>(260);
            chart.AddComponentParameter(261, "LabelFormat", "{value} %");
            // The fixed range 0 to 100 with interval 25 gives grid lines at 0, 25, 50, 75 and 100
            // independent of the data.
            chart.AddComponentParameter(262, "Minimum", 0);
            chart.AddComponentParameter(263, "Maximum", 100);
            chart.AddComponentParameter(264, "Interval", 25d);
            chart.AddAttribute(265, "ChildContent", (RenderFragment)(axis =>
            {
                axis.OpenComponent<ChartAxisMajorGridLines>(266);
                axis.AddComponentParameter(267, "Color", Ui.GridLine);
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisLineStyle>(268);
                axis.AddComponentParameter(269, "Width", 0d);
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisMajorTickLines>(270);
                axis.AddComponentParameter(271, "Width", 0d);
                axis.CloseComponent();
                axis.AddMarkupContent(272, "\n                        ");
                axis.OpenComponent<ChartAxisLabelStyle>(273);
                axis.AddComponentParameter(274, "Color", Ui.Text);
                axis.AddComponentParameter(275, "Size", "12px");
                axis.CloseComponent();
            }));
            chart.CloseComponent();
            chart.AddMarkupContent(276, "\n                    ");
            chart.OpenComponent<ChartSeriesCollection>(277);
            chart.AddAttribute(278, "ChildContent", (RenderFragment)(series =>
            {
                series.OpenComponent<ChartSeries>(279);
                // Autarky is multiplied by 100 for the percent axis; 0.625 is drawn as 62.5 %.
                series.AddComponentParameter(280, "DataSource", MonthSeries(t => t.Autarky * 100));
                series.AddComponentParameter(281, "XName", "X");
                series.AddComponentParameter(282, "YName", "Y");
                series.AddComponentParameter(283, "Name", "Autarkiegrad");
                series.AddComponentParameter(284, "Type", ChartSeriesType.Spline);
                series.AddComponentParameter(285, "Fill", Ui.Green);
                series.AddComponentParameter(286, "Width", 2d);
                series.AddAttribute(287, "ChildContent", (RenderFragment)(inner =>
                {
                    inner.OpenComponent<ChartMarker>(288);
                    inner.AddComponentParameter(289, "Visible", true);
                    inner.AddComponentParameter(290, "Width", 6d);
                    inner.AddComponentParameter(291, "Height", 6d);
                    inner.AddComponentParameter(292, "Fill", Ui.Green);
                    inner.CloseComponent();
                }));
                series.CloseComponent();
                series.AddMarkupContent(293, "\n                        ");
                series.OpenComponent<ChartSeries>(294);
                // The self-consumption rate gets the same scaling, so 0.4 appears as 40 %.
                series.AddComponentParameter(295, "DataSource", MonthSeries(t => t.SelfConsumptionRate * 100));
                series.AddComponentParameter(296, "XName", "X");
                series.AddComponentParameter(297, "YName", "Y");
                series.AddComponentParameter(298, "Name", "Eigenverbrauchsquote");
                series.AddComponentParameter(299, "Type", ChartSeriesType.Spline);
                series.AddComponentParameter(300, "Fill", Ui.Navy);
                series.AddComponentParameter(301, "Width", 2d);
                series.AddAttribute(302, "ChildContent", (RenderFragment)(inner =>
                {
                    inner.OpenComponent<ChartMarker>(303);
                    inner.AddComponentParameter(304, "Visible", true);
                    inner.AddComponentParameter(305, "Width", 6d);
                    inner.AddComponentParameter(306, "Height", 6d);
                    inner.AddComponentParameter(307, "Fill", Ui.Navy);
                    inner.CloseComponent();
                }));
                series.CloseComponent();
            }));
            chart.CloseComponent();
            chart.AddMarkupContent(308, "\n                    ");
            chart.OpenComponent<ChartTooltipSettings>(309);
            chart.AddComponentParameter(310, "Enable", true);
            chart.AddComponentParameter(311, "Shared", true);
            chart.CloseComponent();
            chart.AddMarkupContent(312, "\n                    ");
            chart.OpenComponent<ChartLegendSettings>(313);
            chart.AddComponentParameter(314, "Visible", true);
            chart.AddComponentParameter(315, "Position", LegendPosition.Top);
            chart.AddAttribute(316, "ChildContent", (RenderFragment)(legend =>
            {
                legend.OpenComponent<ChartLegendTextStyle>(317);
                legend.AddComponentParameter(318, "Color", Ui.Text);
                legend.AddComponentParameter(319, "Size", "13px");
                legend.CloseComponent();
            }));
            chart.CloseComponent();
        }));
        // Keyed on Ui like the other charts, for the same rebuild on a theme switch.
        builder.SetKey(Ui);
        builder.CloseComponent();
        builder.CloseElement();
        // Closes the first two-column row.
        builder.CloseElement();
        builder.AddMarkupContent(320, "\n\n        ");

        // Second two-column row: cumulative savings and revenue, then electricity price and
        // feed-in tariff, both on date axes fed by _periods.
        builder.OpenElement(321, "div");
        builder.AddAttribute(322, "class", "grid-2");

        // Ersparnis und Vergütung
        builder.OpenElement(323, "section");
        builder.AddAttribute(324, "class", "card chart-host");
        builder.AddMarkupContent(325, "<div class=\"section-head\"><h2 class=\"section-label\">Ersparnis und Vergütung</h2>\n                    <span class=\"muted\">kumuliert</span></div>\n                ");
        builder.OpenComponent<SfChart>(326);
        builder.AddComponentParameter(327, "Theme", Ui.ChartTheme);
        builder.AddComponentParameter(328, "Height", "300px");
        builder.AddComponentParameter(329, "Background", "transparent");
        builder.AddAttribute(330, "ChildContent", (RenderFragment)(chart =>
        {
            chart.OpenComponent<ChartArea>(331);
            chart.AddAttribute(332, "ChildContent", (RenderFragment)(area =>
            {
                area.OpenComponent<ChartAreaBorder>(333);
                area.AddComponentParameter(334, "Width", 0d);
                area.CloseComponent();
            }));
            chart.CloseComponent();
            chart.AddMarkupContent(335, "\n                    ");
            chart.OpenComponent<ChartPrimaryXAxis>(336);
            // DateTime axis: points sit at their period dates rather than at equal steps, labelled
            // as MMM yy at month intervals; Shift moves the first and last labels inward so they
            // stay inside the chart.
            chart.AddComponentParameter(337, "ValueType", ValueType.DateTime);
            chart.AddComponentParameter(338, "LabelFormat", "MMM yy");
            chart.AddComponentParameter(339, "IntervalType", IntervalType.Months);
            chart.AddComponentParameter(340, "LabelIntersectAction", LabelIntersectAction.Hide);
            chart.AddComponentParameter(341, "EdgeLabelPlacement", EdgeLabelPlacement.Shift);
            chart.AddAttribute(342, "ChildContent", (RenderFragment)(axis =>
            {
                axis.OpenComponent<ChartAxisMajorGridLines>(343);
                axis.AddComponentParameter(344, "Width", 0d);
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisLabelStyle>(345);
                axis.AddComponentParameter(346, "Color", Ui.Text);
                axis.AddComponentParameter(347, "Size", "12px");
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisLineStyle>(348);
                axis.AddComponentParameter(349, "Color", Ui.GridLine);
                axis.CloseComponent();
            }));
            chart.CloseComponent();
            chart.AddMarkupContent(350, "\n                    ");
            chart.OpenComponent<ChartPrimaryYAxis>(351);
            chart.AddComponentParameter(352, "LabelFormat", "N0");
            chart.AddComponentParameter(353, "Title", "€");
            chart.AddAttribute(354, "ChildContent", (RenderFragment)(axis =>
            {
                axis.OpenComponent<ChartAxisMajorGridLines>(355);
                axis.AddComponentParameter(356, "Color", Ui.GridLine);
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisLineStyle>(357);
                axis.AddComponentParameter(358, "Width", 0d);
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisMajorTickLines>(359);
                axis.AddComponentParameter(360, "Width", 0d);
                axis.CloseComponent();
                axis.AddMarkupContent(361, "\n                        ");
                axis.OpenComponent<ChartAxisLabelStyle>(362);
                axis.AddComponentParameter(363, "Color", Ui.Text);
                axis.AddComponentParameter(364, "Size", "12px");
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisTitleStyle>(365);
                axis.AddComponentParameter(366, "Color", Ui.Text);
                axis.AddComponentParameter(367, "Size", "12px");
                axis.CloseComponent();
            }));
            chart.CloseComponent();
            chart.AddMarkupContent(368, "\n                    ");
            chart.OpenComponent<ChartSeriesCollection>(369);
            chart.AddAttribute(370, "ChildContent", (RenderFragment)(series =>
            {
                series.OpenComponent<ChartSeries>(371);
                // Savings are the first stacking area, so they form the lower band.
                series.AddComponentParameter(372, "DataSource", PeriodSeries(p => p.SavingsTotal));
                series.AddComponentParameter(373, "XName", "X");
                series.AddComponentParameter(374, "YName", "Y");
                series.AddComponentParameter(375, "Name", "Ersparnis");
                series.AddComponentParameter(376, "Type", ChartSeriesType.StackingArea);
                series.AddComponentParameter(377, "Fill", Ui.Green);
                series.AddComponentParameter(378, "Opacity", 0.85);
                series.CloseComponent();
                series.AddMarkupContent(379, "\n                        ");
                series.OpenComponent<ChartSeries>(380);
                // Feed-in revenue stacks on the savings, so the upper edge is the sum of both per
                // period; 800 € savings and 300 € revenue put the top line at 1,100 €.
                series.AddComponentParameter(381, "DataSource", PeriodSeries(p => p.FeedInRevenueTotal));
                series.AddComponentParameter(382, "XName", "X");
                series.AddComponentParameter(383, "YName", "Y");
                series.AddComponentParameter(384, "Name", "Vergütung");
                series.AddComponentParameter(385, "Type", ChartSeriesType.StackingArea);
                series.AddComponentParameter(386, "Fill", Ui.Navy);
                series.AddComponentParameter(387, "Opacity", 0.85);
                series.CloseComponent();
            }));
            chart.CloseComponent();
            chart.AddMarkupContent(388, "\n                    ");
            chart.OpenComponent<ChartTooltipSettings>(389);
            chart.AddComponentParameter(390, "Enable", true);
            chart.AddComponentParameter(391, "Shared", true);
            chart.CloseComponent();
            chart.AddMarkupContent(392, "\n                    ");
            chart.OpenComponent<ChartLegendSettings>(393);
            chart.AddComponentParameter(394, "Visible", true);
            chart.AddComponentParameter(395, "Position", LegendPosition.Top);
            chart.AddAttribute(396, "ChildContent", (RenderFragment)(legend =>
            {
                legend.OpenComponent<ChartLegendTextStyle>(397);
                legend.AddComponentParameter(398, "Color", Ui.Text);
                legend.AddComponentParameter(399, "Size", "13px");
                legend.CloseComponent();
            }));
            chart.CloseComponent();
        }));
        // Keyed on Ui so a theme switch recreates this chart too.
        builder.SetKey(Ui);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(400, "\n\n            ");

        // Strompreis und Vergütung
        builder.OpenElement(401, "section");
        builder.AddAttribute(402, "class", "card chart-host");
        builder.AddMarkupContent(403, "<div class=\"section-head\"><h2 class=\"section-label\">Strompreis und Vergütung</h2>\n                    <span class=\"muted\">€/kWh, tagesgenau gewichtet</span></div>\n                ");
        builder.OpenComponent<SfChart>(404);
        builder.AddComponentParameter(405, "Theme", Ui.ChartTheme);
        builder.AddComponentParameter(406, "Height", "300px");
        builder.AddComponentParameter(407, "Background", "transparent");
        builder.AddAttribute(408, "ChildContent", (RenderFragment)(chart =>
        {
            chart.OpenComponent<ChartArea>(409);
            chart.AddAttribute(410, "ChildContent", (RenderFragment)(area =>
            {
                area.OpenComponent<ChartAreaBorder>(411);
                area.AddComponentParameter(412, "Width", 0d);
                area.CloseComponent();
            }));
            chart.CloseComponent();
            chart.AddMarkupContent(413, "\n                    ");
            chart.OpenComponent<ChartPrimaryXAxis>(414);
            chart.AddComponentParameter(415, "ValueType", ValueType.DateTime);
            chart.AddComponentParameter(416, "LabelFormat", "MMM yy");
            chart.AddComponentParameter(417, "IntervalType", IntervalType.Months);
            chart.AddComponentParameter(418, "LabelIntersectAction", LabelIntersectAction.Hide);
            chart.AddComponentParameter(419, "EdgeLabelPlacement", EdgeLabelPlacement.Shift);
            chart.AddAttribute(420, "ChildContent", (RenderFragment)(axis =>
            {
                axis.OpenComponent<ChartAxisMajorGridLines>(421);
                axis.AddComponentParameter(422, "Width", 0d);
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisLabelStyle>(423);
                axis.AddComponentParameter(424, "Color", Ui.Text);
                axis.AddComponentParameter(425, "Size", "12px");
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisLineStyle>(426);
                axis.AddComponentParameter(427, "Color", Ui.GridLine);
                axis.CloseComponent();
            }));
            chart.CloseComponent();
            chart.AddMarkupContent(428, "\n                    ");
            chart.OpenComponent<ChartPrimaryYAxis>(429);
            // Prices in €/kWh such as 0.32 or 0.08 need two decimals, since N0 would print such
            // ticks as 0. Minimum 0 keeps the baseline at zero.
            chart.AddComponentParameter(430, "LabelFormat", "N2");
            chart.AddComponentParameter(431, "Minimum", 0);
            chart.AddAttribute(432, "ChildContent", (RenderFragment)(axis =>
            {
                axis.OpenComponent<ChartAxisMajorGridLines>(433);
                axis.AddComponentParameter(434, "Color", Ui.GridLine);
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisLineStyle>(435);
                axis.AddComponentParameter(436, "Width", 0d);
                axis.CloseComponent();
                axis.OpenComponent<ChartAxisMajorTickLines>(437);
                axis.AddComponentParameter(438, "Width", 0d);
                axis.CloseComponent();
                axis.AddMarkupContent(439, "\n                        ");
                axis.OpenComponent<ChartAxisLabelStyle>(440);
                axis.AddComponentParameter(441, "Color", Ui.Text);
                axis.AddComponentParameter(442, "Size", "12px");
                axis.CloseComponent();
            }));
            chart.CloseComponent();
            chart.AddMarkupContent(443, "\n                    ");
            chart.OpenComponent<ChartSeriesCollection>(444);
            chart.AddAttribute(445, "ChildContent", (RenderFragment)(series =>
            {
                series.OpenComponent<ChartSeries>(446);
                // StepLine holds each period's price flat until the next period's date and then
                // jumps, so changes show as steps rather than slopes.
                series.AddComponentParameter(447, "DataSource", PeriodSeries(p => p.ElectricityPrice));
                series.AddComponentParameter(448, "XName", "X");
                series.AddComponentParameter(449, "YName", "Y");
                series.AddComponentParameter(450, "Name", "Arbeitspreis");
                series.AddComponentParameter(451, "Type", ChartSeriesType.StepLine);
                series.AddComponentParameter(452, "Fill", Ui.Orange);
                series.AddComponentParameter(453, "Width", 2d);
                series.CloseComponent();
                series.AddMarkupContent(454, "\n                        ");
                series.OpenComponent<ChartSeries>(455);
                // The feed-in tariff uses the same step form on the same axis, so both rates are
                // read against one €/kWh scale.
                series.AddComponentParameter(456, "DataSource", PeriodSeries(p => p.FeedInTariff));
                series.AddComponentParameter(457, "XName", "X");
                series.AddComponentParameter(458, "YName", "Y");
                series.AddComponentParameter(459, "Name", "Einspeisevergütung");
                series.AddComponentParameter(460, "Type", ChartSeriesType.StepLine);
                series.AddComponentParameter(461, "Fill", Ui.Navy);
                series.AddComponentParameter(462, "Width", 2d);
                series.CloseComponent();
            }));
            chart.CloseComponent();
            chart.AddMarkupContent(463, "\n                    ");
            chart.OpenComponent<ChartTooltipSettings>(464);
            chart.AddComponentParameter(465, "Enable", true);
            chart.AddComponentParameter(466, "Shared", true);
            chart.CloseComponent();
            chart.AddMarkupContent(467, "\n                    ");
            chart.OpenComponent<ChartLegendSettings>(468);
            chart.AddComponentParameter(469, "Visible", true);
            chart.AddComponentParameter(470, "Position", LegendPosition.Top);
            chart.AddAttribute(471, "ChildContent", (RenderFragment)(legend =>
            {
                legend.OpenComponent<ChartLegendTextStyle>(472);
                legend.AddComponentParameter(473, "Color", Ui.Text);
                legend.AddComponentParameter(474, "Size", "13px");
                legend.CloseComponent();
            }));
            chart.CloseComponent();
        }));
        // Keyed on Ui like the other charts.
        builder.SetKey(Ui);
        builder.CloseComponent();
        builder.CloseElement();
        // Closes the second two-column row; the yearly comparison follows inside the outer stack.
        builder.CloseElement();

        // Jahresvergleich
        if (_data.Years.Count > 0)
        {
            // Rendered only when _data.Years has entries. It reads _data.Years directly, so the 12
            // Monate and Gesamt buttons do not change it.
            builder.OpenElement(475, "section");
            builder.AddAttribute(476, "class", "card");
            builder.AddMarkupContent(477, "<div class=\"section-head\"><h2 class=\"section-label\">Jahresvergleich</h2>\n                    <span class=\"muted\">unvollständige Jahre mit Anzahl erfasster Tage</span></div>\n                ");

            // The same years appear twice: in this list with class only-mobile and in the grid
            // below with class only-desktop.
            builder.OpenElement(478, "div");
            builder.AddAttribute(479, "class", "list only-mobile");
            // AsEnumerable makes Reverse resolve to LINQ's Enumerable.Reverse, which yields the
            // items in reverse order without changing _data.Years; on a List, its own Reverse
            // would reorder it in place and return nothing. The list thus shows the years opposite
            // to their stored order, while the desktop grid starts in stored order.
            foreach (YearSummary year in _data.Years.AsEnumerable().Reverse())
            {
                // Sequence numbers inside the loop are the same on every pass; without keys,
                // Blazor matches the rows by position between renders.
                builder.OpenElement(480, "div");
                builder.AddAttribute(481, "class", "list-item");
                builder.OpenElement(482, "span");
                builder.AddAttribute(483, "class", "list-title");
                builder.AddContent(484, year.Year);
                // Incomplete years get a chip with the number of recorded days; Days 142 renders
                // 142 Tage next to the year.
                if (!year.Totals.IsComplete)
                {
                    builder.OpenElement(485, "span");
                    builder.AddAttribute(486, "class", "chip");
                    builder.AddContent(487, year.Totals.Days);
                    builder.AddContent(488, " Tage");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(489, "\n                            ");
                builder.OpenElement(490, "span");
                builder.AddAttribute(491, "class", "list-meta");
                // The meta line combines the year's production and autarky; the amount on the
                // right is the year's Benefit.
                builder.AddContent(492, Format.Kwh(year.Totals.Production, 0));
                builder.AddMarkupContent(493, " · Autarkie ");
                builder.AddContent(494, Format.Percent(year.Totals.Autarky, 1));
                builder.CloseElement();
                builder.AddMarkupContent(495, "\n                            ");
                builder.OpenElement(496, "span");
                builder.AddAttribute(497, "class", "list-amount");
                builder.AddContent(498, Format.Euro(year.Totals.Benefit));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(499, "\n                ");

            builder.OpenElement(500, "div");
            builder.AddAttribute(501, "class", "only-desktop");
            // Desktop grid bound to the unfiltered _data.Years, with column sorting enabled.
            builder.OpenComponent<SfGrid<YearSummary>>(502);
            builder.AddComponentParameter(503, "DataSource", _data.Years);
            builder.AddComponentParameter(504, "AllowSorting", true);
            builder.AddAttribute(505, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<GridColumns>(506);
                grid.AddAttribute(507, "ChildContent", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<GridColumn>(508);
                    // Only the Jahr column binds a Field; the other columns have none and render
                    // their cells through templates from each row's Totals.
                    columns.AddComponentParameter(509, "Field", "Year");
                    columns.AddComponentParameter(510, "HeaderText", "Jahr");
                    columns.AddComponentParameter(511, "Width", "120");
                    // The template receives the row as object and casts it to YearSummary, which
                    // holds because the grid's DataSource is _data.Years. The cell repeats the
                    // incomplete-year chip of the mobile list.
                    columns.AddAttribute(512, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        var row = (YearSummary)context;
                        cell.AddContent(513, row.Year);
                        if (!row.Totals.IsComplete)
                        {
                            cell.OpenElement(514, "span");
                            cell.AddAttribute(515, "class", "chip");
                            cell.AddContent(516, row.Totals.Days);
                            cell.AddContent(517, " Tage");
                            cell.CloseElement();
                        }
                    }));
                    columns.CloseComponent();
                    columns.AddMarkupContent(518, "\n                            ");
                    columns.OpenComponent<GridColumn>(519);
                    columns.AddComponentParameter(520, "HeaderText", "Produktion");
                    columns.AddComponentParameter(521, "Width", "120");
                    columns.AddComponentParameter(522, "TextAlign", TextAlign.Center);
                    columns.AddAttribute(523, "Template", (RenderFragment<object>)(context => cell =>
                        cell.AddContent(524, Format.Kwh(((YearSummary)context).Totals.Production, 0))));
                    columns.CloseComponent();
                    columns.AddMarkupContent(525, "\n                            ");
                    columns.OpenComponent<GridColumn>(526);
                    columns.AddComponentParameter(527, "HeaderText", "Eigenverbrauch");
                    columns.AddComponentParameter(528, "Width", "130");
                    columns.AddComponentParameter(529, "TextAlign", TextAlign.Center);
                    columns.AddAttribute(530, "Template", (RenderFragment<object>)(context => cell =>
                        cell.AddContent(531, Format.Kwh(((YearSummary)context).Totals.SelfConsumption, 0))));
                    columns.CloseComponent();
                    columns.AddMarkupContent(532, "\n                            ");
                    columns.OpenComponent<GridColumn>(533);
                    columns.AddComponentParameter(534, "HeaderText", "Einspeisung");
                    columns.AddComponentParameter(535, "Width", "120");
                    columns.AddComponentParameter(536, "TextAlign", TextAlign.Center);
                    columns.AddAttribute(537, "Template", (RenderFragment<object>)(context => cell =>
                        cell.AddContent(538, Format.Kwh(((YearSummary)context).Totals.GridExport, 0))));
                    columns.CloseComponent();
                    columns.AddMarkupContent(539, "\n                            ");
                    columns.OpenComponent<GridColumn>(540);
                    columns.AddComponentParameter(541, "HeaderText", "Netzbezug");
                    columns.AddComponentParameter(542, "Width", "120");
                    columns.AddComponentParameter(543, "TextAlign", TextAlign.Center);
                    columns.AddAttribute(544, "Template", (RenderFragment<object>)(context => cell =>
                        cell.AddContent(545, Format.Kwh(((YearSummary)context).Totals.GridImport, 0))));
                    columns.CloseComponent();
                    columns.AddMarkupContent(546, "\n                            ");
                    columns.OpenComponent<GridColumn>(547);
                    columns.AddComponentParameter(548, "HeaderText", "Autarkie");
                    columns.AddComponentParameter(549, "Width", "100");
                    columns.AddComponentParameter(550, "TextAlign", TextAlign.Center);
                    columns.AddAttribute(551, "Template", (RenderFragment<object>)(context => cell =>
                        cell.AddContent(552, Format.Percent(((YearSummary)context).Totals.Autarky, 1))));
                    columns.CloseComponent();
                    columns.AddMarkupContent(553, "\n                            ");
                    columns.OpenComponent<GridColumn>(554);
                    columns.AddComponentParameter(555, "HeaderText", "Nutzen");
                    columns.AddComponentParameter(556, "Width", "120");
                    columns.AddComponentParameter(557, "TextAlign", TextAlign.Center);
                    columns.AddAttribute(558, "Template", (RenderFragment<object>)(context => cell =>
                        cell.AddContent(559, Format.Euro(((YearSummary)context).Totals.Benefit))));
                    columns.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            // Closes the yearly comparison section.
            builder.CloseElement();
        }

        // Closes the outer stack opened before the first chart; the early returns above never open
        // it, so elements stay balanced on every path.
        builder.CloseElement();
    }

    /// <summary>
    /// Range choices for SetRange: Year keeps the months on or after the cutoff eleven months
    /// before the newest Start, All keeps everything. Year is the first member and so the default
    /// value of _range.
    /// </summary>
    private enum Range { Year, All }
}
