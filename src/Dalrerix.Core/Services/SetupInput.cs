/*
 * Holds the initial setup form's input, with nullable values so that anything not entered stays
 * null. The computed flags tell which groups (costs, tariff, first reading) were filled in.
 * SetupStatus summarises which data already exists.
 */
using Dalrerix.Core.Models;

namespace Dalrerix.Core.Services;

/// <summary>Eingaben der Ersteinrichtung.</summary>
public sealed class SetupInput
{
    /// <summary>Bezeichnung des ersten Zählers.</summary>
    public string MeterName { get; set; } = "Zweirichtungszähler";

    /// <summary>Inbetriebnahme der Anlage.</summary>
    public DateTime? CommissioningDate { get; set; }

    /// <summary>Kosten der PV-Anlage.</summary>
    public decimal? PvSystemCost { get; set; }

    /// <summary>Kosten des Batteriespeichers.</summary>
    public decimal? BatteryCost { get; set; }
    public decimal? Subsidy { get; set; }
    public decimal? ElectricityPrice { get; set; }
    public decimal? FeedInTariff { get; set; }
    public string? ProviderName { get; set; }
    public string? MeterNumber { get; set; }
    public decimal? InitialGridImport { get; set; }
    public decimal? InitialGridExport { get; set; }
    public DateTime? ReadingDate { get; set; }
    public decimal? GridImport { get; set; }
    public decimal? GridExport { get; set; }
    public decimal? Production { get; set; }

    /// <summary>
    /// Null and zero are treated alike, so only a positive amount counts; a zero subsidy alone does
    /// not.
    /// </summary>
    public bool HasCosts => (PvSystemCost ?? 0) > 0 || (BatteryCost ?? 0) > 0 || (Subsidy ?? 0) > 0;

    /// <summary>
    /// Any entered value counts, including 0; ReadingDate alone does not.
    /// </summary>
    public bool HasReading => GridImport.HasValue || GridExport.HasValue || Production.HasValue;

    public bool HasTariff => ElectricityPrice.HasValue || FeedInTariff.HasValue;
}

/// <summary>
/// Einrichtungszustand: Anzahl der Ablesungen sowie die vorhandenen Tarife, Zähler und Investitionen.
/// </summary>
public sealed record SetupStatus(
    int ReadingCount,
    IReadOnlyList<Tariff> Tariffs,
    IReadOnlyList<Meter> Meters,
    IReadOnlyList<Investment> Investments)
{
    public bool HasReadings => ReadingCount > 0;

    /// <summary>
    /// True only when all four counts are zero.
    /// </summary>
    public bool IsEmpty => ReadingCount == 0 && Tariffs.Count == 0 && Meters.Count == 0 && Investments.Count == 0;
}
