namespace Dalrerix.Shared.Pages;

using Dalrerix.Core;
using Dalrerix.Core.Calculation;
using Dalrerix.Core.Services;
using Dalrerix.Shared.Components;
using Dalrerix.Shared.Services;
using Microsoft.AspNetCore.Components;

public partial class Dashboard
{
    /// <summary>Cascaded theme; the charts are keyed on it so they re-render when it changes.</summary>
    [CascadingParameter]
    public UiTheme Ui { get; set; } = UiTheme.Light;

    /// <summary>
    /// The service provider resolves IAccountInfo optionally, and GetService yields null when it is
    /// not registered.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private CalculationService Calculation { get; set; } = null!;

    private DashboardData? _data;

    /// <summary>
    /// Blazor runs OnParametersSet only after this awaited load completes, so the chart data is
    /// built from loaded data.
    /// </summary>
    protected override async Task OnInitializedAsync()
        => _data = await Calculation.GetDashboardAsync();

    /// <summary>Data prepared for the charts.</summary>
    private List<ChartPoint> _benefitLine = [];
    private List<ChartPoint> _investmentLine = [];
    private List<(int Year, List<CategoryPoint> Months, string Color)> _monthSeries = [];

    private static readonly string[] MonthAbbreviations =
        ["Jan", "Feb", "Mär", "Apr", "Mai", "Jun", "Jul", "Aug", "Sep", "Okt", "Nov", "Dez"];

    /// <summary>Builds the chart data from the loaded dashboard data.</summary>
    protected override void OnParametersSet()
    {
        var d = _data;
        // Returning leaves the chart lists unchanged, which are empty on the first render.
        if (d is null || !d.HasData)
        {
            return;
        }

        _benefitLine = [.. d.Periods.Select(p => ChartPoint.Of(p.Date, p.BenefitTotal))];
        // The investment is a flat line spanning the first to the last period date.
        _investmentLine =
        [
            ChartPoint.Of(d.Periods[0].Date, d.TotalInvestment),
            ChartPoint.Of(d.Periods[^1].Date, d.TotalInvestment),
        ];

        // Only the last three calendar years, each in its own color;
        // the current year is always shown in green.
        var years = d.Months.Select(m => m.Year).Distinct().OrderBy(y => y).TakeLast(3).ToList();
        // Colors are listed oldest first to match the ascending years, so the newest year always
        // gets green.
        string[] colors =
            years.Count == 1 ? [Ui.Green] :
            years.Count == 2 ? [Ui.PreviousYear, Ui.Green] :
            [Ui.OlderYear, Ui.PreviousYear, Ui.Green];
        // Each year gets all twelve months; a month with no entry passes a null production value.
        _monthSeries = years.Select((year, i) => (

            Year: year,
            Months: Enumerable.Range(1, 12).Select(month => CategoryPoint.Of(
                    MonthAbbreviations[month - 1],
                    d.Months.FirstOrDefault(m => m.Year == year && m.Month == month)?.Totals.Production))
                .ToList(),
            Color: colors[i]
        )).ToList();
    }

    private static string MonthName(int month)
        => Format.German.DateTimeFormat.GetMonthName(month);

    /// <summary>Time span between two dates in whole years and months.</summary>
    private static string Runtime(DateTime? from, DateTime? to)
    {
        if (from is null || to is null)
        {
            return "–";
        }
        // Whole calendar months, minus one while the end day has not reached the start day: 15 Mar
        // 2022 to 10 May 2024 gives 24 + 2 − 1 = 25, shown as "2 J. 1 Mon.".
        var months = (to.Value.Year - from.Value.Year) * 12 + to.Value.Month - from.Value.Month
            - (to.Value.Day < from.Value.Day ? 1 : 0);
        var (years, rest) = Math.DivRem(months, 12);
        return years == 0 ? $"{rest} Mon." : rest == 0 ? $"{years} J." : $"{years} J. {rest} Mon.";
    }

    /// <summary>First word of the account's display name, unless it is the default name or an e-mail address.</summary>
    private string? FirstName
        => (Services.GetService(typeof(IAccountInfo)) as IAccountInfo)?.DisplayName is { Length: > 0 } name
           && name != "Benutzer" && !name.Contains('@')
            ? name.Split(' ', StringSplitOptions.RemoveEmptyEntries)[0]
            : null;

    /// <summary>Days since the last reading when that is more than 35 days ago, otherwise null.</summary>
    private int? ReadingDue => _data?.LastDate is { } last && (DateTime.Today - last.Date).Days > 35
        ? (DateTime.Today - last.Date).Days
        : null;

    /// <summary>
    /// Amortization progress for the ring, in percent of the investment;
    /// capped at 100.
    /// </summary>
    private double RingValue => Math.Min(100, (double)(_data?.Roi ?? 0) * 100);
}
