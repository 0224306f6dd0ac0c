using Dalrerix.Core.Models;

namespace Dalrerix.Core.Calculation;

/// <summary>
/// One row of the book: the interval of a reading (delta values against the
/// previous reading), the production of the period, the split between
/// self-consumption and grid feed-in, and the savings/revenue based on the
/// then-current tariffs.
/// </summary>
public sealed class PeriodResult
{
    /// <summary>
    /// Identifies the reading this row was computed from.
    /// </summary>
    public Guid ReadingId { get; init; }
    public DateTime Date { get; init; }
    /// <summary>
    /// Null when there is no earlier reading to form an interval with.
    /// </summary>
    public DateTime? PreviousDate { get; init; }
    public int? Days { get; init; }
    public string? MeterName { get; init; }
    /// <summary>
    /// True for a reading taken at a meter swap; the cumulative Total values carry on across it.
    /// </summary>
    public bool IsMeterChange { get; init; }
    public ReadingSource Source { get; init; }
    public string? Notes { get; init; }

    /// <summary>Raw cumulative meter readings (grid/consumption counter) as entered.</summary>
    public decimal? GridImportReading { get; init; }

    /// <summary>Raw cumulative meter readings (feed-in counter) as entered.</summary>
    public decimal GridExportReading { get; init; }

    /// <summary>Cumulative grid import since S0, meter swaps included. Null without the anchor.</summary>
    public decimal? GridImportTotal { get; init; }

    /// <summary>Cumulative grid export since S0, meter swaps included.</summary>
    public decimal GridExportTotal { get; init; }

    /// <summary>Cumulative production cross-check: grid export + self-consumption.</summary>
    public decimal ProductionTotal { get; init; }

    /// <summary>Cumulative self-consumption for the period.</summary>
    public decimal SelfConsumptionTotal { get; init; }

    /// <summary>
    /// Self-consumption rate (0..1) computed from cumulative totals:
    /// 1 - GridExportTotal / ProductionTotal. Null if no actual production has
    /// been recorded yet. Use this instead of the per-period rate (which goes
    /// nonsensical when a meter reset makes the per-period delta zero).
    /// </summary>
    public decimal? SelfConsumptionRateTotal { get; init; }

    /// <summary>Grid import for the period (kWh). Null when the satellite reading is missing or the counter was reset without one.</summary>
    public decimal? GridImport { get; init; }

    /// <summary>
    /// Feed-in for the period in kWh. Not nullable, unlike GridImport, because GridExportReading
    /// always has a value.
    /// </summary>
    public decimal GridExport { get; init; }

    /// <summary>Production for the period in kWh.</summary>
    public decimal Production { get; init; }

    /// <summary>Self-consumption in kWh.</summary>
    public decimal SelfConsumption { get; init; }

    /// <summary>Self-consumption rate: self-consumption / production (0..1).</summary>
    public decimal? SelfConsumptionRate { get; init; }

    /// <summary>Autarky rate: self-consumption / consumption (0..1). Null if consumption is unknown or zero.</summary>
    public decimal? Autarky { get; init; }

    /// <summary>Production per day of the period, the comparison basis for period records.</summary>
    public decimal? ProductionPerDay { get; init; }

    /// <summary>Electricity price, snapshotted from the tariff valid at the end of the period.</summary>
    public decimal ElectricityPrice { get; init; }

    /// <summary>Feed-in tariff, snapshotted the same way.</summary>
    public decimal FeedInTariff { get; init; }

    /// <summary>Euros saved.</summary>
    public decimal Savings { get; init; }

    /// <summary>
    /// Euros earned from feed-in, priced at the FeedInTariff snapshot.
    /// </summary>
    public decimal FeedInRevenue { get; init; }

    /// <summary>
    /// Computed rather than stored, so it always equals its two parts; e.g. savings of 12.40 plus
    /// feed-in revenue of 3.10 gives 15.50.
    /// </summary>
    public decimal Benefit => Savings + FeedInRevenue;

    /// <summary>Per day of the period, comparable across period lengths.</summary>
    public decimal? BenefitPerDay { get; init; }

    /// <summary>Cumulative savings since S0, so a single period can be plausibilised.</summary>
    public decimal SavingsTotal { get; init; }

    /// <summary>Cumulative feed-in revenue since S0.</summary>
    public decimal FeedInRevenueTotal { get; init; }

    /// <summary>
    /// Cumulative counterpart of Benefit, derived the same way so it cannot drift from the two
    /// running totals.
    /// </summary>
    public decimal BenefitTotal => SavingsTotal + FeedInRevenueTotal;
}
