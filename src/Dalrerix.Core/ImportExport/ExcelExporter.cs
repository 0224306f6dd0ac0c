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

    private const string DateFormat = "dd.mm.yyyy";
    private const string KwhFormat = "#,##0.0";
    private const string EuroFormat = "#,##0.00 €";
    private const string RateFormat = "0.0000";
    private const string PercentFormat = "0.0%";

    /// <summary>Erzeugt die Excel-Datei mit den Rohdaten-Blättern und der Auswertung.</summary>
    public static byte[] Create(
        IReadOnlyList<Reading> readings,
        IReadOnlyList<Meter> meters,
        IReadOnlyList<Tariff> tariffs,
        IReadOnlyList<Investment> investments,
        CalculationResult calculation)
    {
        using var book = new XLWorkbook();

        WriteTable(book.AddWorksheet(EvaluationSheet), calculation.Periods,
            ("Datum", (PeriodResult p) => (object)p.Date, DateFormat),
            ("Zähler", (PeriodResult p) => (object?)p.MeterName, null),
            ("Tage", (PeriodResult p) => (object)p.Days, "0"),
            ("Bezug (kWh)", (PeriodResult p) => (object)p.GridImport, KwhFormat),
            ("Einspeisung (kWh)", (PeriodResult p) => (object)p.GridExport, KwhFormat),
            ("Produktion (kWh)", (PeriodResult p) => (object)p.Production, KwhFormat),
            ("Eigenverbrauch (kWh)", (PeriodResult p) => (object)p.SelfConsumption, KwhFormat),
            ("EV-Quote", (PeriodResult p) => (object?)p.SelfConsumptionRate, PercentFormat),
            ("Autarkiegrad", (PeriodResult p) => (object?)p.Autarky, PercentFormat),
            ("kWh je Tag", (PeriodResult p) => (object?)p.ProductionPerDay, KwhFormat),
            ("Arbeitspreis (€/kWh)", (PeriodResult p) => (object?)p.ElectricityPrice, RateFormat),
            ("Vergütungssatz (€/kWh)", (PeriodResult p) => (object?)p.FeedInTariff, RateFormat),
            ("Ersparnis", (PeriodResult p) => (object?)p.Savings, EuroFormat),
            ("Vergütung", (PeriodResult p) => (object?)p.FeedInRevenue, EuroFormat),
            ("Nutzen", (PeriodResult p) => (object?)p.Benefit, EuroFormat),
            ("Nutzen je Tag", (PeriodResult p) => (object?)p.BenefitPerDay, EuroFormat),
            ("Ersparnis gesamt", (PeriodResult p) => (object)p.SavingsTotal, EuroFormat),
            ("Vergütung gesamt", (PeriodResult p) => (object)p.FeedInRevenueTotal, EuroFormat),
            ("Nutzen gesamt", (PeriodResult p) => (object)p.BenefitTotal, EuroFormat),
            ("Bezug gesamt (kWh)", (PeriodResult p) => (object)p.GridImportTotal, KwhFormat),
            ("Einspeisung gesamt (kWh)", (PeriodResult p) => (object)p.GridExportTotal, KwhFormat),
            ("Produktion gesamt (kWh)", (PeriodResult p) => (object)p.ProductionTotal, KwhFormat),
            ("Eigenverbrauch gesamt (kWh)", (PeriodResult p) => (object)p.SelfConsumptionTotal, KwhFormat),
            ("EV-Quote gesamt", (PeriodResult p) => (object?)p.SelfConsumptionRateTotal, PercentFormat));

        WriteTable(book.AddWorksheet(ReadingsSheet), readings.OrderBy(r => r.Date).ToList(),
            ("Datum", (Reading r) => (object)r.Date, DateFormat),
            ("Bezug 1.8.0 (kWh)", (Reading r) => (object?)r.GridImport, KwhFormat),
            ("Einspeisung 2.8.0 (kWh)", (Reading r) => (object?)r.GridExport, KwhFormat),
            ("Produktion (kWh)", (Reading r) => (object?)r.Production, KwhFormat),
            ("Quelle", (Reading r) => (object?)r.Source.ToString(), null),
            ("Notiz", (Reading r) => (object?)r.Notes, null));

        WriteTable(book.AddWorksheet(MetersSheet), meters.OrderBy(m => m.InstalledDate).ToList(),
            ("Bezeichnung", (Meter m) => (object?)m.Name, null),
            ("Zählernummer", (Meter m) => (object?)m.MeterNumber, null),
            ("Eingebaut am", (Meter m) => (object?)m.InstalledDate, DateFormat),
            ("Anfangsstand Bezug (kWh)", (Meter m) => (object?)m.InitialGridImport, KwhFormat),
            ("Anfangsstand Einspeisung (kWh)", (Meter m) => (object?)m.InitialGridExport, KwhFormat),
            ("Ausbaustand Bezug (kWh)", (Meter m) => (object?)m.FinalGridImport, KwhFormat),
            ("Ausbaustand Einspeisung (kWh)", (Meter m) => (object?)m.FinalGridExport, KwhFormat));

        WriteTable(book.AddWorksheet(TariffsSheet), tariffs.OrderBy(t => t.ValidFrom).ToList(),
            ("Gültig ab", (Tariff t) => (object)t.ValidFrom, DateFormat),
            ("Arbeitspreis (€/kWh)", (Tariff t) => (object)t.ElectricityPrice, RateFormat),
            ("Einspeisevergütung (€/kWh)", (Tariff t) => (object)t.FeedInTariff, RateFormat),
            ("Anbieter", (Tariff t) => (object?)t.ProviderName, null),
            ("Notiz", (Tariff t) => (object?)t.Notes, null));

        WriteTable(book.AddWorksheet(InvestmentsSheet), investments.OrderBy(i => i.Date).ToList(),
            ("Bezeichnung", (Investment i) => (object?)i.Name, null),
            ("Betrag", (Investment i) => (object)i.Amount, EuroFormat),
            ("Datum", (Investment i) => (object)i.Date, DateFormat),
            ("Kategorie", (Investment i) => (object)i.Category.DisplayName, null),
            ("Notiz", (Investment i) => (object?)i.Notes, null));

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
        for (var c = 0; c < columns.Length; c++)
        {
            var header = sheet.Cell(1, c + 1);
            header.Value = columns[c].Header;
            header.Style.Font.Bold = true;

            sheet.Column(c + 1).Width = Math.Max(12, columns[c].Header.Length + 2);
            if (columns[c].Format is not null)
            {
                sheet.Column(c + 1).Style.NumberFormat.Format = columns[c].Format!;
            }
        }

        for (var r = 0; r < rows.Count; r++)
        {
            for (var c = 0; c < columns.Length; c++)
            {
                var cell = sheet.Cell(r + 2, c + 1);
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

        sheet.SheetView.FreezeRows(1);
    }
}
