namespace Dalrerix.Core.Models;

/// <summary>How a meter reading entered the system.</summary>
public enum ReadingSource
{
    /// <summary>Typed in by a resident.</summary>
    Manual,

    /// <summary>Loaded from a meter data file.</summary>
    Import,

    Calculated,

    /// <summary>Read off a photographed meter face.</summary>
    PhotoOcr
}

/// <summary>
/// Stichtagsablesung mit den Zählerständen für Bezug und Einspeisung sowie der Produktion.
/// </summary>
public class Reading
{
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>Ablesedatum.</summary>
    public DateTime Date { get; set; }

    /// <summary>Zählerstand Bezug in kWh; leer, wenn nicht abgelesen.</summary>
    public decimal? GridImport { get; set; }

    /// <summary>Zählerstand Einspeisung in kWh.</summary>
    public decimal GridExport { get; set; }

    /// <summary>Zählerstand Produktion in kWh.</summary>
    public decimal Production { get; set; }

    /// <summary>
    /// Defaults to Manual, so code that creates readings any other way must set Source explicitly.
    /// </summary>
    public ReadingSource Source { get; set; } = ReadingSource.Manual;
    public string? Notes { get; set; }
}
