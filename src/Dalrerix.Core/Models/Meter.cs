namespace Dalrerix.Core.Models;

/// <summary>
/// Ein Zähler bzw. ein Zählerplatz in der Anlage. Neue Zähler erhalten einen eigenen
/// Datensatz. <see cref="InitialGridImport"/> und <see cref="InitialGridExport" /> halten
/// den Zählerstand zu Beginn der Nutzung fest.
/// </summary>
public class Meter
{
    /// <summary>
    /// Every new instance gets a fresh id; records loaded by Entity Framework carry their stored id
    /// instead.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>Bezeichnung des Zählers.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Optional; a meter may be stored without a number.
    /// </summary>
    public string? MeterNumber { get; set; }

    /// <summary>Datum des Einbaus bzw. der Inbetriebnahme des Zählers.</summary>
    public DateTime InstalledDate { get; set; }

    /// <summary>Bezugsstand des Zählers bei Inbetriebnahme in kWh.</summary>
    public decimal InitialGridImport { get; set; }

    /// <summary>Einspeisestand des Zählers bei Inbetriebnahme in kWh.</summary>
    public decimal InitialGridExport { get; set; }

    /// <summary>
    /// Zählerstand des Bezugs bei Ausbau in kWh. Zusammen mit <see cref="FinalGridExport"/>
    /// markiert das den Ausbau.
    /// </summary>
    public decimal? FinalGridImport { get; set; }

    /// <summary>Zählerstand der Einspeisung bei Ausbau in kWh (siehe <see cref="FinalGridImport"/>).</summary>
    public decimal? FinalGridExport { get; set; }
}
