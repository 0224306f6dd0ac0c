/*
 * Turns a calculation result into CSV bytes. The output has one header line and one
 * semicolon-separated line per period, in the order of `calculation.Periods`. Numbers use German
 * formatting and are rounded to a fixed number of decimals per column. Missing values become empty
 * fields. The text is encoded as UTF-8 with a byte order mark in front.
 */
using System.Globalization;
using System.Text;
using Dalrerix.Core.Calculation;
using Dalrerix.Core.Models;

namespace Dalrerix.Core.ImportExport;

/// <summary>
/// CSV-Export des Kalkulationsblatts. Ein Satz je Zeitraum, semikolongetrennt
/// wegen der deutschen Excel-Konfiguration; Werte dürfen leer sein.
/// </summary>
public static class CsvExporter
{
    /// <summary>
    /// German formatting writes decimals with a comma, so the semicolon separator never clashes
    /// with numeric values.
    /// </summary>
    private static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");

    /// <summary>CSV-Bytes mit BOM, damit Excel die Umlaute erkennt.</summary>
    public static byte[] Create(CalculationResult calculation)
    {
        // Rates are stored as fractions and scaled here for the percent columns, e.g. 0.3456 × 100
        // = 34.56, which is written as "34,6" with one decimal.
        const int percent = 100;
        var csv = new StringBuilder();
        // The header columns must stay in the same order as the values joined in the loop below,
        // or the columns shift.
        csv.AppendLine(string.Join(';',
            "Datum",
            "Zähler",
            "Tage",
            "Bezug kWh",
            "Einspeisung kWh",
            "Produktion kWh",
            "Eigenverbrauch kWh",
            "EV-Quote %",
            "Autarkiegrad %",
            "kWh je Tag",
            "Arbeitspreis EUR/kWh",
            "Vergütungssatz EUR/kWh",
            "Ersparnis EUR",
            "Vergütung EUR",
            "Nutzen EUR",
            "Nutzen je Tag EUR",
            "Nutzen gesamt EUR"));

        foreach (PeriodResult period in calculation.Periods)
        {
            // A null `Days` becomes an empty field rather than 0.
            csv.AppendLine(string.Join(';',
                period.Date.ToString("dd.MM.yyyy", German),
                Escape(period.MeterName),
                period.Days?.ToString(German) ?? string.Empty,
                N(period.GridImport, 1),
                N(period.GridExport, 1),
                N(period.Production, 1),
                N(period.SelfConsumption, 1),
                N(period.SelfConsumptionRate * percent, 1),
                N(period.Autarky * percent, 1),
                N(period.ProductionPerDay, 2),
                N(period.ElectricityPrice, 4),
                N(period.FeedInTariff, 4),
                N(period.Savings, 2),
                N(period.FeedInRevenue, 2),
                N(period.Benefit, 2),
                N(period.BenefitPerDay, 2),
                N(period.BenefitTotal, 2)));
        }

        // `GetBytes` does not emit the preamble, so the BOM is copied in front of the content by
        // hand.
        byte[] preamble = Encoding.UTF8.GetPreamble();
        byte[] content = Encoding.UTF8.GetBytes(csv.ToString());
        var buffer = new byte[preamble.Length + content.Length];
        int offset = 0;
        preamble.CopyTo(buffer, offset);
        offset += preamble.Length;
        content.CopyTo(buffer, offset);
        return buffer;
    }

    /// <summary>
    /// Rounds with `Math.Round`, which by default rounds halves to even, e.g. 2.345 with 2 decimals
    /// gives 2.34, written as "2,34". The "F" format then only pads zeros, e.g. 5 with 2 decimals
    /// gives "5,00".
    /// </summary>
    private static string N(decimal? value, int decimals) =>
        value is { } v ? Math.Round(v, decimals).ToString("F" + decimals, German) : string.Empty;

    /// <summary>Verpackt den Text in Anführungszeichen, wenn er das Trennzeichen oder Anführungszeichen enthält.</summary>
    private static string Escape(string? text) =>
        text == null || (!text.Contains(';') && !text.Contains('"'))
            ? text ?? string.Empty
            : $"\"{text.Replace("\"", "\"\"")}\"";
}
