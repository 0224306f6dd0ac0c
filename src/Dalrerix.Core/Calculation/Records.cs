/*
 * Immutable result records that group best-of statistics, a month beside its prior-year
 * counterpart, and year-to-date totals with optional prior-year values.
 */
namespace Dalrerix.Core.Calculation;

public sealed record PvRecords(
    MonthSummary? BestProductionMonth,
    MonthSummary? BestBenefitMonth,
    MonthSummary? BestAutarkyMonth,
    MonthSummary? BestSelfConsumptionRateMonth,
    PeriodResult? BestProductionPerDay,
    YearSummary? BestYear
);

/// <summary>
/// PreviousYear is nullable, so callers must handle a month with no prior-year summary.
/// </summary>
public sealed record MonthComparison(MonthSummary Current, MonthSummary? PreviousYear);

public sealed record YearToDateComparison(
    int Year,
    int UntilMonth,
    PeriodTotals Current,
    PeriodTotals? PreviousYear
);
