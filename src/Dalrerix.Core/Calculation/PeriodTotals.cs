/*
 * Holds the summed measurements of one period, a month or a year, and derives per-day, rate and
 * autarky values from them on read; MonthSummary and YearSummary each wrap one such set.
 */
namespace Dalrerix.Core.Calculation;

public sealed class PeriodTotals
{
    public int Days { get; init; }
    /// <summary>Kalendertage des Zeitraums, Tage ohne Messung eingeschlossen.</summary>
    public int CalendarDays { get; init; }
    public decimal Production { get; init; }
    public decimal GridExport { get; init; }
    public decimal SelfConsumption { get; init; }
    public decimal Savings { get; init; }
    public decimal FeedInRevenue { get; init; }
    public decimal? GridImport { get; init; }
    internal decimal AutarkySelfConsumption { get; init; }
    internal decimal AutarkyGridImport { get; init; }

    /// <summary>Vollständig, wenn jeder Kalendertag des Zeitraums gemessen ist.</summary>
    public bool IsComplete => Days >= CalendarDays;

    public decimal Benefit => Savings + FeedInRevenue;
    public decimal? ProductionPerDay => Days > 0 ? Production / Days : null;
    public decimal? SelfConsumptionRate => Production > 0 ? SelfConsumption / Production : null;
    /// <summary>
    /// Uses the internal autarky sums: for example, 300 self-consumed and 100 imported give 300 /
    /// 400 = 0.75; the result is null when both are zero.
    /// </summary>
    public decimal? Autarky => AutarkySelfConsumption + AutarkyGridImport > 0
        ? AutarkySelfConsumption / (AutarkySelfConsumption + AutarkyGridImport)
        : null;
}

public sealed class MonthSummary
{
    public int Year { get; init; }
    public int Month { get; init; }
    public required PeriodTotals Totals { get; init; }

    /// <summary>
    /// This is the first day of the month at midnight; a Month outside 1 to 12 makes the DateTime
    /// constructor throw.
    /// </summary>
    public DateTime Start => new(Year, Month, 1);
}

public sealed class YearSummary
{
    public int Year { get; init; }
    public required PeriodTotals Totals { get; init; }
}
