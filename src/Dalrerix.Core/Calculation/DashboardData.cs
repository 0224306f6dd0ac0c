using Dalrerix.Core.Models;

namespace Dalrerix.Core.Calculation;

/// <summary>
/// Aufbereitete Kennzahlen für den Dashboard-Tab. Die Gesamtwerte stammen aus der
/// letzten Zeitraum-Zeile und müssen nicht neu berechnet werden. Was zusätzlich gebraucht
/// wird — amortisiert sich die Anlage überhaupt, wann, die jüngste Benefit pro
/// Tag, Monatsstatistiken und Rekorde — leitet diese Klasse aus den Perioden ab.
/// </summary>
public sealed class DashboardData
{
    public required CalculationResult Calculation { get; init; }
    public IReadOnlyList<PeriodResult> Periods => Calculation.Periods;

    public bool HasData => Periods.Count > 0;
    public DateTime? FirstDate { get; init; }
    public DateTime? LastDate { get; init; }

    /// <summary>
    /// Die Gesamtwerte stehen in der letzten Zeitraum-Zeile — nicht in einer eigenen
    /// Summenzeile.
    /// </summary>
    public decimal TotalProduction { get; init; }
    public decimal TotalGridExport { get; init; }
    public decimal TotalSelfConsumption { get; init; }
    public decimal? SelfConsumptionRateTotal { get; init; }
    public decimal? AutarkyLastPeriod { get; init; }
    /// <summary>Autarkie der Zeiträume, die höchstens ein Jahr vor dem letzten Datum
    /// beginnen.</summary>
    public decimal? AutarkyLast12Months { get; init; }
    public decimal TotalSavings { get; init; }
    public decimal TotalFeedInRevenue { get; init; }
    public decimal TotalBenefit { get; init; }
    public decimal TotalInvestment { get; init; }
    public decimal Balance => TotalBenefit - TotalInvestment;
    /// <summary>
    /// This is a plain ratio, not a percentage. A benefit of 3000 against an investment of 10000
    /// gives 0.3.
    /// </summary>
    public decimal? Roi { get; init; }
    public decimal? BenefitPerDayLastPeriod { get; init; }
    public decimal? BenefitPerDayAverage { get; init; }
    public decimal? BenefitPerDayLast12Months { get; init; }
    public decimal? ProductionPerDayLastPeriod { get; init; }

    public bool IsAmortized { get; init; }
    public DateTime? AmortizationDate { get; init; }
    public decimal? AmortizationYears { get; init; }
    /// <summary>Von der Prognose benutzte Tagesleistung, z. B. "Ø der letzten 12 Monate".</summary>
    public string? ForecastBasis { get; init; }

    public PvRecords? Records { get; init; }
    public MonthComparison? LastMonth { get; init; }
    public YearToDateComparison? YearToDate { get; init; }
    public IReadOnlyList<MonthSummary> Months { get; init; } = Array.Empty<MonthSummary>();
    public IReadOnlyList<YearSummary> Years { get; init; } = Array.Empty<YearSummary>();
}

public static class DashboardCalculator
{
    /// <summary>
    /// Mindestzahl gemessener Tage, ab der der Ø der letzten 12 Monate als Basis für die
    /// Benefit/Tag-Anzeige und die Prognose dient — ein kurzer Abschnitt würde sie sonst
    /// stark verzerren.
    /// </summary>
    private const int MinDaysFor12MonthBasis = 330;

    /// <summary>
    /// Returns only the calculation and the investment sum when there are no periods. HasData is
    /// then false and every other figure keeps its default.
    /// </summary>
    public static DashboardData Build(CalculationResult calculation, IEnumerable<Investment> investments)
    {
        // If there are no investments the sum is 0, so Roi stays null and no amortization is
        // reported.
        decimal investment = investments.Sum(i => i.Amount);
        var periods = calculation.Periods;
        if (periods.Count == 0)
        {
            return new DashboardData { Calculation = calculation, TotalInvestment = investment };
        }

        PeriodResult first = periods[0];
        PeriodResult last = periods[^1];

        // Periods with null or zero Days are left out of both the benefit sum and the day count,
        // so they cannot distort the average.
        var datedPeriods = periods.Where(p => p.Days is > 0).ToList();
        int daysTotal = datedPeriods.Sum(p => p.Days!.Value);
        decimal? averagePerDay = daysTotal <= 0
            ? null
            : datedPeriods.Sum(p => p.Benefit) / daysTotal;
        // The window holds periods whose PreviousDate is at most one year before the last date. A
        // period without PreviousDate is never part of it.
        var last12Months = datedPeriods
            .Where(p => p.PreviousDate is { } previousDate && previousDate >= last.Date.AddYears(-1))
            .ToList();
        int daysLast12 = last12Months.Sum(p => p.Days!.Value);
        // Below 330 measured days the 12-month average is null, and the forecast falls back to the
        // average since the start. Example: 360 days with a benefit of 540 give 1.5 per day.
        decimal? last12PerDay = daysLast12 < MinDaysFor12MonthBasis
            ? null
            : last12Months.Sum(p => p.Benefit) / daysLast12;

        decimal totalBenefit = last.BenefitTotal;
        var (isAmortized, amortizationDate, basis) = ForecastAmortization(periods, investment, last12PerDay, averagePerDay);

        var months = MonthlyStatistics.SummarizeMonths(periods);
        var years = MonthlyStatistics.SummarizeYears(months);

        return new DashboardData
        {
            Calculation = calculation,
            FirstDate = first.Date,
            LastDate = last.Date,
            TotalProduction = last.ProductionTotal,
            TotalGridExport = last.GridExportTotal,
            TotalSelfConsumption = last.SelfConsumptionTotal,
            SelfConsumptionRateTotal = last.SelfConsumptionRateTotal,
            AutarkyLastPeriod = last.Autarky,
            AutarkyLast12Months = Autarky(last12Months),
            TotalSavings = last.SavingsTotal,
            TotalFeedInRevenue = last.FeedInRevenueTotal,
            TotalBenefit = totalBenefit,
            TotalInvestment = investment,
            Roi = investment > 0 ? totalBenefit / investment : null,
            BenefitPerDayLastPeriod = last.BenefitPerDay,
            BenefitPerDayAverage = averagePerDay,
            BenefitPerDayLast12Months = last12PerDay,
            ProductionPerDayLastPeriod = last.ProductionPerDay,
            IsAmortized = isAmortized,
            AmortizationDate = amortizationDate,
            AmortizationYears = amortizationDate is null
                ? null
                : (decimal)(amortizationDate.Value - first.Date).TotalDays / 365.25m,
            ForecastBasis = basis,
            Months = months,
            Years = years,
            Records = MonthlyStatistics.FindRecords(periods, months, years),
            LastMonth = MonthlyStatistics.CompareLastMonth(months),
            YearToDate = MonthlyStatistics.CompareYearToDate(months),
        };
    }

    /// <summary>
    /// IsAmortized is true only when a recorded period has reached the investment. A forecast date
    /// always comes with false.
    /// </summary>
    private static (bool IsAmortized, DateTime? Date, string? Basis) ForecastAmortization(
        IReadOnlyList<PeriodResult> periods,
        decimal investment,
        decimal? last12PerDay,
        decimal? averagePerDay)
    {
        if (investment <= 0)
        {
            return (false, null, null);
        }
        // Takes the first period whose cumulative benefit covers the investment. Its date is used
        // and no forecast basis is given.
        PeriodResult? reached = periods.FirstOrDefault(p => p.BenefitTotal >= investment);
        if (reached is not null)
        {
            return (true, reached.Date, null);
        }
        (decimal perDay, string basis) = last12PerDay is > 0
            ? (last12PerDay.Value, "Ø der letzten 12 Monate")
            : (averagePerDay ?? 0, "Ø seit Inbetriebnahme");
        if (perDay <= 0)
        {
            return (false, null, null);
        }

        PeriodResult last = periods[^1];
        // Clamp before to avoid overflow to absurd dates when perDay is tiny.
        double daysRemaining = (double)((investment - last.BenefitTotal) / perDay);
        // Forecasts more than 36500 days ahead return no date at all.
        if (daysRemaining > 365 * 100)
        {
            return (false, null, null);
        }
        // Pragmatic: wir nutzen den letzten Stand + Ø-PV-Benefit, nicht die Tarifkurve.
        return (false, last.Date.AddDays(Math.Ceiling(daysRemaining)), basis);
    }

    /// <summary>
    /// Only periods with a measured grid import count. Example: 300 self-consumed and 100 imported
    /// give 0.75. The result is null when the denominator is 0.
    /// </summary>
    private static decimal? Autarky(IEnumerable<PeriodResult> periods)
    {
        var withGrid = periods.Where(p => p.GridImport.HasValue).ToList();
        decimal denominator = withGrid.Sum(p => p.SelfConsumption + p.GridImport!.Value);
        return denominator > 0 ? withGrid.Sum(p => p.SelfConsumption) / denominator : null;
    }
}
