/*
 * Builds an .xlsx workbook in memory from readings, meters, tariffs, investments and the
 * calculated period results, and returns the saved file as a byte array. Create adds five
 * worksheets in a fixed order. Each sheet gets a list of rows and a set of (header, value
 * selector, number format) tuples, which it passes to the generic WriteTable. WriteTable writes a
 * bold header row, sets the widths and formats of the columns, and then writes one typed row per
 * item.
 */
using ClosedXML.Excel;
using Dalrerix.Core.Calculation;
using Dalrerix.Core.Models;

namespace Dalrerix.Core.ImportExport;

/// <summary>
/// Schreibt die private PV-Anlage als .xlsx-Tabelle: die Rohdaten (Ablesungen, Zähler,
/// Tarife) sowie das Auswertungsblatt aus der Berechnung. Pure Klasse ohne Abhängigkeiten.
/// </summary>
public static class ExcelExporter
{
    /// <summary>Name des Blatts mit den Rohdaten der Ablesungen.</summary>
    public const string ReadingsSheet = "Ablesungen";

    /// <summary>Name des Blatts mit den Rohdaten der Zähler.</summary>
    public const string MetersSheet = "Zähler";

    /// <summary>Name des Blatts mit den Rohdaten der Tarife.</summary>
    public const string TariffsSheet = "Tarife";

    /// <summary>Name des Blatts mit den Rohdaten der Investitionen.</summary>
    public const string InvestmentsSheet = "Investitionen";

    /// <summary>Name des Blatts mit der berechneten Auswertung je Zeitraum.</summary>
    public const string EvaluationSheet = "Auswertung";

    /// <summary>
    /// These are Excel number-format codes, not .NET format strings, and they are applied per
    /// column; in Excel, "mm" between day and year means month.
    /// </summary>
    private const string DateFormat = "dd.mm.yyyy";
    private const string KwhFormat = "#,##0.0";
    private const string EuroFormat = "#,##0.00 €";
    private const string RateFormat = "0.0000";
    /// <summary>
    /// Excel multiplies by 100 for "%", so a rate stored as the fraction 0.375 shows as 37.5%.
    /// </summary>
    private const string PercentFormat = "0.0%";

    /// <summary>Erzeugt die Excel-Datei mit den Rohdaten-Blättern und der Auswertung.</summary>
    public static byte[] Create(
        IReadOnlyList<Reading> readings,
        IReadOnlyList<Meter> meters,
        IReadOnlyList<Tariff> tariffs,
        IReadOnlyList<Investment> investments,
        CalculationResult calculation)
    {
        // Disposing the workbook through using releases it even if a value selector throws before
        // SaveAs.
        using var book = new XLWorkbook();

        // Tabs appear in AddWorksheet order, so the evaluation is the first sheet; its periods
        // keep the order the calculation delivers, while the raw-data sheets below are sorted.
        WriteTable(book.AddWorksheet(EvaluationSheet), calculation.Periods,
            ("Datum", (PeriodResult p) => p.Date, DateFormat),
            ("Zähler", (PeriodResult p) => p.MeterName, null),
            ("Tage", (PeriodResult p) => p.Days, "0"),
            ("Bezug (kWh)", (PeriodResult p) => p.GridImport, KwhFormat),
            ("Einspeisung (kWh)", (PeriodResult p) => p.GridExport, KwhFormat),
            ("Produktion (kWh)", (PeriodResult p) => p.Production, KwhFormat),
            ("Eigenverbrauch (kWh)", (PeriodResult p) => p.SelfConsumption, KwhFormat),
            ("EV-Quote", (PeriodResult p) => p.SelfConsumptionRate, PercentFormat),
            ("Autarkiegrad", (PeriodResult p) => p.Autarky, PercentFormat),
            ("kWh je Tag", (PeriodResult p) => p.ProductionPerDay, KwhFormat),
            ("Arbeitspreis (€/kWh)", (PeriodResult p) => p.ElectricityPrice, RateFormat),
            ("Vergütungssatz (€/kWh)", (PeriodResult p) => p.FeedInTariff, RateFormat),
            ("Ersparnis", (PeriodResult p) => p.Savings, EuroFormat),
            ("Vergütung", (PeriodResult p) => p.FeedInRevenue, EuroFormat),
            ("Nutzen", (PeriodResult p) => p.Benefit, EuroFormat),
            ("Nutzen je Tag", (PeriodResult p) => p.BenefitPerDay, EuroFormat),
            ("Ersparnis gesamt", (PeriodResult p) => p.SavingsTotal, EuroFormat),
            ("Vergütung gesamt", (PeriodResult p) => p.FeedInRevenueTotal, EuroFormat),
            ("Nutzen gesamt", (PeriodResult p) => p.BenefitTotal, EuroFormat),
            ("Bezug gesamt (kWh)", (PeriodResult p) => p.GridImportTotal, KwhFormat),
            ("Einspeisung gesamt (kWh)", (PeriodResult p) => p.GridExportTotal, KwhFormat),
            ("Produktion gesamt (kWh)", (PeriodResult p) => p.ProductionTotal, KwhFormat),
            ("Eigenverbrauch gesamt (kWh)", (PeriodResult p) => p.SelfConsumptionTotal, KwhFormat),
            ("EV-Quote gesamt", (PeriodResult p) => p.SelfConsumptionRateTotal, PercentFormat));

        // OrderBy is a stable sort, so readings with equal dates keep their input order; ToList
        // supplies the IReadOnlyList that WriteTable needs, and the Source enum is written as its
        // name text.
        WriteTable(book.AddWorksheet(ReadingsSheet), readings.OrderBy(r => r.Date).ToList(),
            ("Datum", (Reading r) => r.Date, DateFormat),
            ("Bezug 1.8.0 (kWh)", (Reading r) => r.GridImport, KwhFormat),
            ("Einspeisung 2.8.0 (kWh)", (Reading r) => r.GridExport, KwhFormat),
            ("Produktion (kWh)", (Reading r) => r.Production, KwhFormat),
            ("Quelle", (Reading r) => r.Source.ToString(), null),
            ("Notiz", (Reading r) => r.Notes, null));

        WriteTable(book.AddWorksheet(MetersSheet), meters.OrderBy(m => m.InstalledDate).ToList(),
            ("Bezeichnung", (Meter m) => m.Name, null),
            ("Zählernummer", (Meter m) => m.MeterNumber, null),
            ("Eingebaut am", (Meter m) => m.InstalledDate, DateFormat),
            ("Anfangsstand Bezug (kWh)", (Meter m) => m.InitialGridImport, KwhFormat),
            ("Anfangsstand Einspeisung (kWh)", (Meter m) => m.InitialGridExport, KwhFormat),
            ("Ausbaustand Bezug (kWh)", (Meter m) => m.FinalGridImport, KwhFormat),
            ("Ausbaustand Einspeisung (kWh)", (Meter m) => m.FinalGridExport, KwhFormat));

        WriteTable(book.AddWorksheet(TariffsSheet), tariffs.OrderBy(t => t.ValidFrom).ToList(),
            ("Gültig ab", (Tariff t) => t.ValidFrom, DateFormat),
            ("Arbeitspreis (€/kWh)", (Tariff t) => t.ElectricityPrice, RateFormat),
            ("Einspeisevergütung (€/kWh)", (Tariff t) => t.FeedInTariff, RateFormat),
            ("Anbieter", (Tariff t) => t.ProviderName, null),
            ("Notiz", (Tariff t) => t.Notes, null));

        // The category is written through DisplayName rather than the enum-like value itself.
        WriteTable(book.AddWorksheet(InvestmentsSheet), investments.OrderBy(i => i.Date).ToList(),
            ("Bezeichnung", (Investment i) => i.Name, null),
            ("Betrag", (Investment i) => i.Amount, EuroFormat),
            ("Datum", (Investment i) => i.Date, DateFormat),
            ("Kategorie", (Investment i) => i.Category.DisplayName, null),
            ("Notiz", (Investment i) => i.Notes, null));

        // SaveAs writes the whole package into the stream, and ToArray copies all of its bytes
        // whatever the stream position is.
        using var stream = new MemoryStream();
        book.SaveAs(stream);
        return stream.ToArray();
    }

    /// <summary>Schreibt eine Tabelle mit Überschrift, typisiertem Zellwert und Zahlenformat ins Blatt.</summary>
    private static void WriteTable<T>(
        IXLWorksheet sheet,
        IReadOnlyList<T> rows,
        params (string Header, Func<T, object?> Value, string? Format)[] columns)
    {
        // ClosedXML rows and columns are 1-based, so column index c maps to column c + 1, and row
        // 1 holds the headers.
        for (var c = 0; c < columns.Length; c++)
        {
            var header = sheet.Cell(1, c + 1);
            header.Value = columns[c].Header;
            header.Style.Font.Bold = true;

            // The width is the header length plus 2, but at least 12 characters; "Einspeisung
            // gesamt (kWh)" has 24 characters and gets 26, while "Tage" gets 12.
            sheet.Column(c + 1).Width = Math.Max(12, columns[c].Header.Length + 2);
            if (columns[c].Format is not null)
            {
                // The format is set on the whole column style, so every data cell below inherits
                // it; columns with a null format keep Excel's General format.
                sheet.Column(c + 1).Style.NumberFormat.Format = columns[c].Format!;
            }
        }

        // Data starts in row 2; an empty list leaves a sheet that has only the header row.
        for (var r = 0; r < rows.Count; r++)
        {
            for (var c = 0; c < columns.Length; c++)
            {
                var cell = sheet.Cell(r + 2, c + 1);
                // A boxed nullable value with content arrives as its underlying type, so a
                // decimal? holding 12.5 goes through the decimal case and null becomes a blank
                // cell. DateTime, decimal and int stay typed, so the column formats apply to them.
                // Any other type is written as its ToString text.
                cell.Value = columns[c].Value(rows[r]) switch
                {
                    null => Blank.Value,
                    DateTime d => d,
                    decimal m => m,
                    int i => i,
                    var other => other.ToString()
                };
            }
        }

        // Freezing row 1 keeps the headers visible while scrolling through long tables.
        sheet.SheetView.FreezeRows(1);
    }
}
