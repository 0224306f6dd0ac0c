using System.Globalization;

namespace Dalrerix.Shared;

/// <summary>
/// Deutsche Schreibweise für Daten, Zahlen, Energie und Beträge. Ein unbekannter Wert erscheint als „–“.
/// </summary>
public static class Format
{
    /// <summary>
    /// This is the same dash as the DayRange separator, so a range with no end reads "01.04.2025 –
    /// –".
    /// </summary>
    private const string Unknown = "–";

    /// <summary>
    /// Fixed to de-DE, whatever the current UI culture is.
    /// </summary>
    public static CultureInfo German { get; } = CultureInfo.GetCultureInfo("de-DE");

    /// <summary>06.05.2025</summary>
    public static string Day(DateTime? date) => date?.ToString("dd.MM.yyyy", German) ?? Unknown;

    /// <summary>01.04.2025 – 06.05.2025; ohne Anfang nur das Ende.</summary>
    public static string DayRange(DateTime? from, DateTime? to) => from is null ? Day(to) : $"{Day(from)} – {Day(to)}";

    /// <summary>Mai 2025</summary>
    public static string MonthYear(DateTime? date) => date?.ToString("MMMM yyyy", German) ?? Unknown;

    /// <summary>1.234,5</summary>
    public static string Number(decimal? value, int decimals) => value?.ToString("N" + decimals, German) ?? Unknown;

    /// <summary>
    /// Null gives the bare dash without a unit; 1234.5m with one decimal gives "1.234,5 kWh".
    /// </summary>
    public static string Kwh(decimal? value, int decimals) => value is null ? Unknown : Number(value, decimals) + " kWh";

    /// <summary>
    /// Always two decimals: 12m gives "12,00 €".
    /// </summary>
    public static string Euro(decimal? value) => value is null ? Unknown : Number(value, 2) + " €";

    /// <summary>Ein Anteil (0,25) als Prozent: 25 %.</summary>
    public static string Percent(decimal? fraction, int decimals) => fraction is null ? Unknown : Number(fraction * 100m, decimals) + " %";

    /// <summary>Preis je kWh: 0,329 €/kWh.</summary>
    public static string Rate(decimal? euroPerKwh) => euroPerKwh is null ? Unknown : euroPerKwh.Value.ToString("0.00##", German) + " €/kWh";
}
