using Dalrerix.Core.Models;

namespace Dalrerix.Core.ImportExport;

/// <summary>Fehler bei einem Import mit für den Nutzer lesbarer Meldung.</summary>
public sealed class ImportException(string message) : Exception(message);

/// <summary>
/// Ergebnis eines Imports: die zu importierenden Datensätze sowie Hinweise auf übersprungene
/// oder unvollständige Inhalte. Der Import ist rein – es wird nichts gespeichert.
/// </summary>
public sealed class ImportData
{
    /// <summary>Bezeichnung des Quellformats (für die Anzeige).</summary>
    public required string Format { get; init; }

    /// <summary>Importierte Ablesungen.</summary>
    public List<Reading> Readings { get; } = [];

    /// <summary>Importierte Zähler.</summary>
    public List<Meter> Meters { get; } = [];

    /// <summary>Importierte Tarife.</summary>
    public List<Tariff> Tariffs { get; } = [];

    /// <summary>Importierte Investitionen.</summary>
    public List<Investment> Investments { get; } = [];

    /// <summary>Hinweise zu übersprungenen oder unvollständigen Daten.</summary>
    public List<string> Warnings { get; } = [];
}
