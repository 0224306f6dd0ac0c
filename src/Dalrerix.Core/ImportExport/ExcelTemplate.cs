/*
 * Builds the import template as an xlsx workbook with ClosedXML and returns its bytes. Create adds
 * a summary sheet and four input sheets, each filled from date-sorted data. Each input sheet is
 * described by a list of Column entries: WriteHeader turns them into styled headers with notes and
 * column formats, and WriteFormulas turns them into per-row formulas for a fixed number of
 * prepared rows. The formulas reach across sheets: readings look up the meter and tariff valid on
 * their date, meter offsets use the readings assigned to the previous meter, and the summary reads
 * the last filled reading row. Column letters and summary cell addresses are written into the
 * formula strings by hand, so the order of columns and figures is part of the contract.
 */
using ClosedXML.Excel;
using Dalrerix.Core.Demo;
using Dalrerix.Core.Models;
using System.Globalization;

namespace Dalrerix.Core.ImportExport;

/// <summary>
/// Mustertabelle für den Excel-Import.
///
/// Der Import übernimmt nur die Eingabespalten (dunkelblau). Die grünen Spalten rechnet Excel, die grauen
/// sind Hilfsspalten für die Formeln. Die Auswertung berechnet die App beim Import selbst.
/// </summary>
public static class ExcelTemplate
{
    /// <summary>
    /// Added first in Create, so it becomes the first tab of the workbook.
    /// </summary>
    public const string SummarySheet = "Kennzahlen";

    /// <summary>Wie viele Ablesungszeilen mit Formeln vorbereitet werden.</summary>
    public const int ReadingRows = 1000;
    /// <summary>
    /// Prepared row counts below the header: ranges span rows 2 to count + 1, so meters use rows 2
    /// to 21 and tariffs rows 2 to 51; for investments the count only sizes the category validation
    /// and the summary sum.
    /// </summary>
    public const int MeterRows = 20;
    public const int TariffRows = 50;
    public const int InvestmentRows = 200;

    /// <summary>
    /// Excel number format codes, interpreted by Excel rather than .NET, so mm after dd means month
    /// here.
    /// </summary>
    private const string DateFormat = "dd.mm.yyyy";
    private const string KwhFormat = "#,##0.0";
    private const string EuroFormat = "#,##0.00 €";
    private const string RateFormat = "0.0000";
    private const string PercentFormat = "0.0%";

    /// <summary>
    /// One sheet column: Kind selects header and fill colours, Note becomes a comment on the header
    /// cell, and Formula gets the current row r and the row above p and returns the formula body
    /// without the blank check that WriteFormulas wraps around it.
    /// </summary>
    private sealed record Column(
        ColumnKind Kind,
        string Header,
        string? Format,
        double Width,
        string? Note,
        Func<int, int, string>? Formula);

    /// <summary>
    /// Input columns only hold values; Formula and Helper columns get generated formulas and differ
    /// only in colours, with helpers also using the muted font.
    /// </summary>
    private enum ColumnKind { Input, Formula, Helper }

    /// <summary>Arbeitsmappe mit Eingabeblättern, Werten und Formeln für den Excel-Import.</summary>
    public static byte[] CreateSample(DateTime today)
    {
        // Demo data goes through the same writing path as real data.
        return Create(DemoData.Create(today));
    }

    /// <summary>Arbeitsmappe mit den Eingabeblättern der Datenbasis.</summary>
    public static byte[] Create(DemoDataSet data)
    {
        using var workbook = new XLWorkbook();

        WriteSummary(workbook.AddWorksheet(SummarySheet));
        // Each list is sorted by date before writing, because the lookups count dates with COUNTIF
        // and use the count as a row index, which only hits the right row when the column is
        // ascending.
        WriteReadings(workbook.AddWorksheet(ExcelExporter.ReadingsSheet),
            data.Readings.OrderBy(r => r.Date).ToList());
        WriteTariffs(workbook.AddWorksheet(ExcelExporter.TariffsSheet),
            data.Tariffs.OrderBy(t => t.ValidFrom).ToList());
        WriteMeters(workbook.AddWorksheet(ExcelExporter.MetersSheet),
            data.Meters.OrderBy(m => m.InstalledDate).ToList());
        WriteInvestments(workbook.AddWorksheet(ExcelExporter.InvestmentsSheet),
            data.Investments.OrderBy(i => i.Date).ToList());

        // Asks Excel to recalculate every formula when the file is opened, so the generated
        // formulas show results right away.
        workbook.FullCalculationOnLoad = true;

        using var stream = new MemoryStream();
        workbook.SaveAs(stream);

        // ToArray copies the buffer before the using declarations dispose stream and workbook at
        // the end of the method.
        return stream.ToArray();
    }

    // Bezug und Einspeisung laufen über alle Zähler fort: Zu den Ständen eines Zählers wird der Versatz aller
    // früheren Zähler addiert, damit ein Zählerwechsel keinen Sprung in den Differenzen erzeugt.
    private static void WriteReadings(IXLWorksheet sheet, IReadOnlyList<Reading> readings)
    {
        // One header row plus the prepared reading rows, so row 1001 is the last row covered by
        // validation.
        int lastRow = 1 + ReadingRows;

        // This list fixes the column letters: A to F inputs, G to Y formulas, Z to AE helpers. The
        // formulas address these letters directly, so inserting or moving an entry shifts every
        // later letter and breaks the references.
        var columns = new List<Column>
        {
            Input("Datum", DateFormat, 12,
                "Ablesetag. Neue Ablesungen unten anfügen, nach Datum aufsteigend."),
            Input("Bezug 1.8.0 (kWh)", KwhFormat, 13,
                "Zählerstand Netzbezug (Register 1.8.0) des Zweirichtungszählers. Darf fehlen."),
            Input("Einspeisung 2.8.0 (kWh)", KwhFormat, 14,
                "Zählerstand Einspeisung (Register 2.8.0) des Zweirichtungszählers."),
            Input("Produktion (kWh)", KwhFormat, 13,
                "Gesamtproduktion laut Wechselrichter bzw. Energiemanager."),
            Input("Quelle", null, 9,
                "Wird von der App gefüllt und kann leer bleiben."),
            Input("Notiz", null, 18, null),

            Formula("Tage", "0", 7, (r, p) => $"IF(ISNUMBER($A{p}),$A{r}-$A{p},\"\")"),
            Formula("Netzbezug (kWh)", KwhFormat, 11,
                (r, p) => $"IF(OR($AA{r}=\"\",NOT(ISNUMBER($AA{p}))),\"\",$AA{r}-$AA{p})"),
            Formula("Einspeisung (kWh)", KwhFormat, 12, (r, p) => $"$AB{r}-SUM($AB{p})"),
            Formula("Produktion (kWh)", KwhFormat, 11, (r, p) => $"$D{r}-SUM($D{p})"),
            Formula("Eigenverbrauch (kWh)", KwhFormat, 13, (r, _) => $"J{r}-I{r}"),
            Formula("EV-Quote", PercentFormat, 9, (r, _) => $"IF(J{r}>0,K{r}/J{r},\"\")"),
            Formula("Autarkiegrad", PercentFormat, 11,
                (r, _) => $"IF(H{r}=\"\",\"\",IF(K{r}+H{r}>0,K{r}/(K{r}+H{r}),\"\"))"),
            Formula("kWh je Tag", KwhFormat, 9, (r, _) => $"IF(SUM(G{r})>0,J{r}/G{r},\"\")"),
            Formula("Arbeitspreis (€/kWh)", RateFormat, 12,
                (r, p) => $"IF(SUM(G{r})>0,($AD{r}-$AD{p})/G{r},SUM(INDEX({Tariffs}$B$2:$B${1 + TariffRows},$AC{r})))"),
            Formula("Vergütungssatz (€/kWh)", RateFormat, 13,
                (r, p) => $"IF(SUM(G{r})>0,($AE{r}-$AE{p})/G{r},SUM(INDEX({Tariffs}$C$2:$C${1 + TariffRows},$AC{r})))"),
            Formula("Ersparnis (€)", EuroFormat, 11, (r, _) => $"K{r}*O{r}"),
            Formula("Vergütung (€)", EuroFormat, 11, (r, _) => $"I{r}*P{r}"),
            Formula("Nutzen (€)", EuroFormat, 11, (r, _) => $"Q{r}+R{r}"),
            Formula("Nutzen je Tag (€)", EuroFormat, 11,
                (r, _) => $"IF(SUM(G{r})>0,S{r}/G{r},\"\")"),
            Formula("Ersparnis gesamt (€)", EuroFormat, 13, (r, p) => $"SUM(U{p})+Q{r}"),
            Formula("Vergütung gesamt (€)", EuroFormat, 13, (r, p) => $"SUM(V{p})+R{r}"),
            Formula("Nutzen gesamt (€)", EuroFormat, 13, (r, _) => $"U{r}+V{r}"),
            Formula("Eigenverbrauch gesamt (kWh)", KwhFormat, 14, (r, _) => $"$D{r}-$AB{r}"),
            Formula("EV-Quote gesamt", PercentFormat, 10, (r, _) => $"IF($D{r}>0,X{r}/$D{r},\"\")"),

            Helper("Zähler-Nr.", "0", 8,
                "Zeile des Zählers im Blatt „Zähler“, der am Ablesetag eingebaut war.",
                (r, _) => $"MAX(1,COUNTIF({Meters}$C$2:$C${1 + MeterRows},\"<=\"&$A{r}))"),
            Helper("Bezug fortlaufend (kWh)", KwhFormat, 13,
                "Bezug über alle Zähler fortgeschrieben: Versatz des Zählers + Stand − Anfangsstand.",
                (r, _) => $"IF($B{r}=\"\",\"\",SUM(INDEX({Meters}$H$2:$H${1 + MeterRows},$Z{r}))+$B{r}-SUM(INDEX({Meters}$D$2:$D${1 + MeterRows},$Z{r})))"),
            Helper("Einspeisung fortlaufend (kWh)", KwhFormat, 14,
                "Einspeisung über alle Zähler fortgeschrieben.",
                (r, _) => $"SUM(INDEX({Meters}$I$2:$I${1 + MeterRows},$Z{r}))+$C{r}-SUM(INDEX({Meters}$E$2:$E${1 + MeterRows},$Z{r}))"),
            Helper("Tarif-Nr.", "0", 8,
                "Zeile des Tarifs im Blatt „Tarife“, der am Ablesetag galt.",
                (r, _) => $"MAX(1,COUNTIF({Tariffs}$A$2:$A${1 + TariffRows},\"<=\"&$A{r}))"),
            Helper("Arbeitspreis-Tage", "#,##0.0000", 12,
                "Summe der Tagespreise bis zum Ablesetag. Die Differenz zweier Zeilen geteilt durch " +
                "die Tage ergibt den tagesgenau gewichteten Preis.",
                (r, _) => Cumulative(r, "F", "B")),
            Helper("Vergütungs-Tage", "#,##0.0000", 12,
                "Summe der täglichen Vergütungssätze bis zum Ablesetag.",
                (r, _) => Cumulative(r, "G", "C")),
        };

        // Row 1 holds header text, and the row-2 formulas reach it as p. Previous-row references
        // are therefore wrapped in SUM or ISNUMBER, because SUM of text or an empty-string result
        // counts as 0. The first data row then yields its full value, e.g. I2 = AB2 - SUM(AB1) =
        // AB2, and running totals like U start at Q2.
        WriteHeader(sheet, columns);

        // A missing grid import is written as a blank cell: AA then yields an empty string, and H
        // stays empty in that row and the next, because H needs numbers in AA for both rows.
        for (int i = 0; i < readings.Count; i++)
        {
            var reading = readings[i];
            var row = sheet.Row(i + 2);
            row.Cell(1).Value = reading.Date;
            row.Cell(2).Value = reading.GridImport.HasValue ? (XLCellValue)reading.GridImport.Value : Blank.Value;
            row.Cell(3).Value = reading.GridExport;
            row.Cell(4).Value = reading.Production;
            row.Cell(6).Value = Text(reading.Notes);
        }

        // AC counts tariff start dates up to the reading date, at least 1, so earlier days use the
        // first tariff; AD is the running sum of daily prices. O divides the difference of two
        // rows by the days: with 0.30 from day 1 and 0.40 from day 11, a reading on day 5 has AD =
        // 5 × 0.30 = 1.5, one on day 15 has 3.0 + 5 × 0.40 = 5.0, so O = 3.5 / 10 = 0.35. When G
        // is not positive, O and P fall back to the current tariff's rate.
        WriteFormulas(sheet, columns, ReadingRows);

        // Restricts the prepared date rows to dates after the start of 2000.
        sheet.Range($"A2:A{lastRow}").CreateDataValidation().Date.GreaterThan(new DateTime(2000, 1, 1));

        // Keeps the header row and the date column visible while scrolling.
        sheet.SheetView.Freeze(1, 1);
    }

    private static void WriteTariffs(IXLWorksheet sheet, IReadOnlyList<Tariff> tariffs)
    {
        // F and G chain from row to row: each tariff adds the previous tariff's rate times the
        // days between the two start dates to the previous total. The first row gets 0, because A1
        // holds the header text. Example: 0.30 from day 1 and 0.40 from day 11 give F = 0, then
        // 0.30 × 10 = 3.0.
        var columns = new List<Column>
        {
            Input("Gültig ab", DateFormat, 12,
                "Stichtag, ab dem der Tarif gilt. Tarife nach Datum aufsteigend eintragen; der erste gilt " +
                "auch für frühere Tage."),
            Input("Arbeitspreis (€/kWh)", RateFormat, 13, "Brutto, ohne Grundpreis."),
            Input("Einspeisevergütung (€/kWh)", RateFormat, 15, null),
            Input("Anbieter", null, 16, null),
            Input("Notiz", null, 18, null),

            Helper("Arbeitspreis-Tage bis Vortag", "#,##0.0000", 14,
                "Summe der Tagespreise aller früheren Tarife bis zum Tag vor diesem Stichtag.",
                (r, p) => $"IF(ISNUMBER($A{p}),SUM(F{p})+SUM($B{p})*($A{r}-$A{p}),0)"),
            Helper("Vergütungs-Tage bis Vortag", "#,##0.0000", 14,
                "Summe der täglichen Vergütungssätze aller früheren Tarife.",
                (r, p) => $"IF(ISNUMBER($A{p}),SUM(G{p})+SUM($C{p})*($A{r}-$A{p}),0)"),
        };

        WriteHeader(sheet, columns);

        for (int i = 0; i < tariffs.Count; i++)
        {
            var tariff = tariffs[i];
            var row = sheet.Row(i + 2);
            row.Cell(1).Value = tariff.ValidFrom;
            row.Cell(2).Value = tariff.ElectricityPrice;
            row.Cell(3).Value = tariff.FeedInTariff;
            row.Cell(4).Value = Text(tariff.ProviderName);
            row.Cell(5).Value = Text(tariff.Notes);
        }

        // Rows without a start date in A stay empty because of the blank check that WriteFormulas
        // adds.
        WriteFormulas(sheet, columns, TariffRows);

        sheet.SheetView.FreezeRows(1);
    }

    private static void WriteMeters(IXLWorksheet sheet, IReadOnlyList<Meter> meters)
    {
        // readingZ covers the meter number each reading row got in column Z. LastOfPrevious
        // compares it with COUNT($C$1:$C{p}), the number of install dates up to the previous row,
        // which with ascending dates and no gaps is the previous meter's number. It takes the
        // largest value of the given readings column among the matching rows. SUMPRODUCT makes
        // Excel evaluate the comparison as an array without an array formula, and non-matching
        // rows count as 0.
        string readingZ = $"{Readings}$Z$2:$Z${ReadingRows + 1}";

        // Höchster Stand des vorigen Zählers unter allen Ablesungen, die ihm zugeordnet sind.
        string LastOfPrevious(string column, int p) =>
            $"SUMPRODUCT(MAX(({readingZ}=COUNT($C$1:$C{p}))*{Readings}${column}$2:${column}${ReadingRows + 1}))";

        // Offsets chain like the tariff totals: previous offset + previous meter's end reading −
        // its initial reading. The end reading is the removal reading in F or G if given,
        // otherwise the larger of the initial reading and its highest assigned reading. Example:
        // meter 1 starts at 0 with last reading 5000, meter 2 starts at 10; meter 2 gets offset
        // 5000, and its reading 110 becomes 5000 + 110 − 10 = 5100 in AA. There is no circular
        // reference, because Z on the readings sheet uses only the install dates in C.
        var columns = new List<Column>
        {
            Input("Bezeichnung", null, 20, null),
            Input("Zählernummer", null, 16, null),
            Input("Eingebaut am", DateFormat, 12,
                "Ab diesem Tag gehören Ablesungen zu diesem Zähler. Zähler nach Datum aufsteigend eintragen."),
            Input("Anfangsstand Bezug (kWh)", KwhFormat, 14, "Stand beim Einbau, meist 0."),
            Input("Anfangsstand Einspeisung (kWh)", KwhFormat, 15, "Stand beim Einbau, meist 0."),
            Input("Ausbaustand Bezug (kWh)", KwhFormat, 14,
                "Stand beim Ausbau laut Protokoll. Leer: letzte Ablesung des Zählers."),
            Input("Ausbaustand Einspeisung (kWh)", KwhFormat, 15,
                "Stand beim Ausbau laut Protokoll. Leer: letzte Ablesung des Zählers."),

            // Beim ersten Zähler ohne Vorgänger ist der Versatz 0.
            Helper("Versatz Bezug (kWh)", KwhFormat, 13,
                "Bezug aller früheren Zähler zusammen – wird zu den Ständen dieses Zählers addiert.",
                (r, p) => $"IF(ISNUMBER($C{p}),SUM(H{p})+IF(ISNUMBER($F{p}),$F{p},MAX(SUM($D{p}),{LastOfPrevious("B", p)}))-SUM($D{p}),0)"),
            Helper("Versatz Einspeisung (kWh)", KwhFormat, 14,
                "Einspeisung aller früheren Zähler zusammen.",
                (r, p) => $"IF(ISNUMBER($C{p}),SUM(I{p})+IF(ISNUMBER($G{p}),$G{p},MAX(SUM($E{p}),{LastOfPrevious("C", p)}))-SUM($E{p}),0)"),
        };

        WriteHeader(sheet, columns);

        for (int i = 0; i < meters.Count; i++)
        {
            var meter = meters[i];
            var row = sheet.Row(i + 2);
            row.Cell(1).Value = meter.Name;
            row.Cell(2).Value = Text(meter.MeterNumber);
            row.Cell(3).Value = meter.InstalledDate;
            row.Cell(4).Value = meter.InitialGridImport;
            row.Cell(5).Value = meter.InitialGridExport;
            // Missing removal readings stay blank, so the ISNUMBER test in the offset formula
            // falls back to the assigned readings.
            row.Cell(6).Value = meter.FinalGridImport.HasValue ? (XLCellValue)meter.FinalGridImport.Value : Blank.Value;
            row.Cell(7).Value = meter.FinalGridExport.HasValue ? (XLCellValue)meter.FinalGridExport.Value : Blank.Value;
        }

        // The blank check uses the install date in C instead of column A, since the offsets and
        // the meter lookup depend on that date.
        WriteFormulas(sheet, columns, MeterRows, key: "C");

        sheet.SheetView.FreezeRows(1);
    }

    private static void WriteInvestments(IXLWorksheet sheet, IReadOnlyList<Investment> investments)
    {
        var columns = new List<Column>
        {
            Input("Bezeichnung", null, 26, null),
            Input("Betrag", EuroFormat, 13, "Ausgaben positiv, Förderungen negativ."),
            Input("Datum", DateFormat, 12, null),
            Input("Kategorie", null, 20, "Aus der Liste wählen."),
            Input("Notiz", null, 20, null),
        };

        WriteHeader(sheet, columns);

        for (int i = 0; i < investments.Count; i++)
        {
            var investment = investments[i];
            var row = sheet.Row(i + 2);
            row.Cell(1).Value = investment.Name;
            row.Cell(2).Value = investment.Amount;
            row.Cell(3).Value = investment.Date;
            // Written as its display name, the same text that the list validation below offers.
            row.Cell(4).Value = investment.Category.DisplayName;
            row.Cell(5).Value = Text(investment.Notes);
        }

        // Excel list validation takes the allowed values as one quoted, comma-separated string; it
        // is applied to rows 2 to 201.
        string categories = string.Join(",",
            Enum.GetValues<InvestmentCategory>().Select(c => c.DisplayName));

        sheet.Range($"D2:D{1 + InvestmentRows}").CreateDataValidation()
            .List("\"" + categories + "\"");

        sheet.SheetView.FreezeRows(1);
    }

    /// <summary>
    /// All figures are Excel formulas over the readings and investments sheets; nothing is computed
    /// in C#.
    /// </summary>
    private static void WriteSummary(IXLWorksheet sheet)
    {
        int last = ReadingRows + 1;

        sheet.Cell("A1").Value = "Dalrerix – Mustertabelle";
        sheet.Cell("A1").Style.Font.SetBold().Font.SetFontSize(16).Font.SetFontColor(InputHeader);
        var note = Paragraph(sheet, 2,
            "Beispielwerte einer fiktiven 9,9-kWp-Anlage mit Speicher. Ersetze sie durch deine eigenen und " +
            "importiere die Datei in Dalrerix unter Einstellungen › Import und Export.");
        note.Style.Font.SetFontColor(MutedText);

        // count is the number of entered dates. Latest takes the count-th value of a column, which
        // is the last reading only while the dates fill the rows from row 2 without gaps.
        string count = $"COUNT({Readings}$A$2:$A${last})";
        string Latest(string column) =>
            $"IF({count}=0,\"\",INDEX({Readings}${column}$2:${column}${last},{count}))";

        // Figures land in rows 4 to 18 in list order, e.g. B4 first reading, B5 last reading, B12
        // total benefit, B13 investment, B14 balance, B16 and B17 daily benefit, B18 payback.
        // Later formulas address these cells by hand, so reordering or inserting a figure silently
        // changes what they refer to. SUM(B12) turns an empty result into 0.
        WriteFigures(sheet, 3, "Kennzahl", new[]
        {
            ("Erste Ablesung", $"IF({count}=0,\"\",MIN({Readings}$A$2:$A${last}))", DateFormat),
            ("Letzte Ablesung", $"IF({count}=0,\"\",MAX({Readings}$A$2:$A${last}))", DateFormat),
            ("Ablesungen", count, "0"),
            ("Produktion gesamt (kWh)", Latest("D"), KwhFormat),
            ("Eigenverbrauch gesamt (kWh)", Latest("X"), KwhFormat),
            ("Eigenverbrauchsquote", Latest("Y"), PercentFormat),
            ("Ersparnis gesamt", Latest("U"), EuroFormat),
            ("Vergütung gesamt", Latest("V"), EuroFormat),
            ("Nutzen gesamt", Latest("W"), EuroFormat),
            ("Gesamtinvestition", $"SUM({Investments}$B$2:$B${1 + InvestmentRows})", EuroFormat),
            ("Saldo (Nutzen − Investition)", "SUM(B12)-B13", EuroFormat),
            ("Rückflussquote (RoI)", "IF(B13>0,SUM(B12)/B13,\"\")", PercentFormat),
            ("Nutzen je Tag seit Inbetriebnahme", "IF(SUM(B5)>SUM(B4),SUM(B12)/(B5-B4),\"\")", EuroFormat),
            ("Nutzen je Tag, letzte 12 Monate", "IF(SUM(B23)>=330,B24/B23,\"\")", EuroFormat),
            ("Amortisation",
                "IF(B13<=0,\"\"," +
                $"IF(B14>=0,INDEX({Readings}$A$2:$A${last},COUNTIF({Readings}$W$2:$W${last},\"<\"&B13)+1)," +
                "IF(SUM(B17)+SUM(B16)>0,B5+ROUNDUP((B13-SUM(B12))/IF(SUM(B17)>0,B17,B16),0),\"\")))", DateFormat),
        });

        // B18 either finds the first reading whose running benefit W reaches the investment, by
        // counting the rows below it, or, while the balance is negative, moves the last reading
        // date forward by the remaining amount divided by the daily benefit. Example: investment
        // 12000, benefit 8000 and 4.00 per day over the last 12 months give B5 + 1000 days. C18
        // names the case and the daily rate used, preferring the 12-month rate.
        sheet.Cell("C18").FormulaA1 =
            "IF(B18=\"\",\"\",IF(B14>=0,\"erreicht\",\"Prognose mit \"&IF(SUM(B17)>0,\"Ø der letzten 12 Monate\",\"Ø seit Inbetriebnahme\")))";
        sheet.Cell("C18").Style.Font.SetFontColor(MutedText);

        // Rows 21 to 24: B21 is twelve months before the last reading, B22 the first reading on or
        // after it, B23 the days between, and B24 the benefit since that reading. B17 uses them
        // only from 330 days on, so the 12-month rate stays empty until nearly a year is covered.
        WriteFigures(sheet, 20, "Grundlage für die 12-Monats-Werte", new[]
        {
            ("12 Monate vor der letzten Ablesung", "IF(B5=\"\",\"\",EDATE(B5,-12))", DateFormat),
            ("Erste Ablesung im Zeitraum",
                $"IF(B5=\"\",\"\",INDEX({Readings}$A$2:$A${last},COUNTIF({Readings}$A$2:$A${last},\"<\"&B21)+1))", DateFormat),
            ("Tage im Zeitraum", "IF(B5=\"\",\"\",B5-B22)", "0"),
            ("Nutzen im Zeitraum",
                $"IF(B5=\"\",\"\",SUM(B12)-INDEX({Readings}$W$2:$W${last},COUNTIF({Readings}$A$2:$A${last},\"<\"&B21)+1))", EuroFormat),
        });

        // The row count is formatted with the German culture, so 1000 appears as 1.000 in the
        // text.
        var lines = new[]
        {
            "So funktioniert die Tabelle",
            "Ablesungen: je Ablesung eine Zeile mit Datum und den Zählerständen. Neue Ablesungen unten anfügen, nach Datum aufsteigend. Die erste Zeile ist der Stand bei Inbetriebnahme (meist überall 0).",
            $"Dunkelblaue Spalten sind Eingaben. Grüne Spalten rechnet Excel, graue sind Hilfsspalten – bitte nicht überschreiben. Formeln sind für {ReadingRows.ToString("N0", German)} Ablesungen vorbereitet.",
            "Tarife: Arbeitspreis (brutto, ohne Grundpreis) und Einspeisevergütung je Stichtag. Wechselt der Preis mitten in einem Ablesezeitraum, wird tagesgenau anteilig gerechnet.",
            "Zähler: Beim Zählerwechsel eine Zeile für den neuen Zähler anlegen (Einbaudatum, Anfangsstände) und beim alten die Ausbaustände eintragen. Ohne Ausbaustand gilt die letzte Ablesung des alten Zählers.",
            "Investitionen: Ausgaben positiv, Förderungen negativ, Kategorie aus der Liste.",
            "Import: In Dalrerix unter Einstellungen › Import und Export › Excel importieren. Übernommen werden nur die Eingaben, die Auswertung berechnet die App selbst. Der Import ersetzt alle vorhandenen Daten."
        };

        // The heading goes in row 27, below the second table, and the numbered paragraphs follow
        // in rows 28 to 33.
        sheet.Cell(27, 1).Value = lines[0];
        sheet.Cell(27, 1).Style.Font.SetBold().Font.SetFontColor(InputHeader);

        for (int i = 1; i < lines.Length; i++)
        {
            Paragraph(sheet, 27 + i, $"{i}. {lines[i]}");
        }

        // The widths total 94 character units, close to the 95 characters per line that Paragraph
        // uses to estimate row heights.
        sheet.Column(1).Width = 38;
        sheet.Column(2).Width = 16;
        sheet.Column(3).Width = 40;
    }

    /// <summary>
    /// Merged cells do not grow with wrapped text in Excel, so the height is estimated at 15 points
    /// per 95 characters plus 3; for example, 200 characters give 3 lines and 48 points.
    /// </summary>
    private static IXLRange Paragraph(IXLWorksheet sheet, int row, string text)
    {
        sheet.Cell(row, 1).Value = text;

        var range = sheet.Range(row, 1, row, 3).Merge();
        range.Style.Alignment.SetWrapText().Alignment.SetVertical(XLAlignmentVerticalValues.Top);

        sheet.Row(row).Height = 15 * Math.Ceiling(text.Length / 95.0) + 3;

        return range;
    }

    /// <summary>
    /// Writes a green header row with the title and "Wert", then one row per figure directly below
    /// it, with the label in A and the formula, format and fill in B.
    /// </summary>
    private static void WriteFigures(IXLWorksheet sheet, int headerRow, string title,
        (string Label, string Formula, string Format)[] figures)
    {
        var header = sheet.Range(headerRow, 1, headerRow, 2);
        sheet.Cell(headerRow, 1).Value = title;
        sheet.Cell(headerRow, 2).Value = "Wert";
        header.Style.Font.SetBold().Font.SetFontColor(XLColor.White).Fill.SetBackgroundColor(FormulaHeader);

        for (int i = 0; i < figures.Length; i++)
        {
            int row = headerRow + 1 + i;
            sheet.Cell(row, 1).Value = figures[i].Label;

            var cell = sheet.Cell(row, 2);
            cell.FormulaA1 = figures[i].Formula;
            cell.Style.NumberFormat.Format = figures[i].Format;
            cell.Style.Fill.SetBackgroundColor(FormulaFill).Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);
        }
    }

    /// <summary>
    /// The factories keep kind and fields consistent: inputs have no formula, formula columns no
    /// note, and helpers always both.
    /// </summary>
    private static Column Input(string header, string? format, double width, string? note) =>
        new(ColumnKind.Input, header, format, width, note, null);

    private static Column Formula(string header, string? format, double width, Func<int, int, string> formula) =>
        new(ColumnKind.Formula, header, format, width, null, formula);

    private static Column Helper(string header, string? format, double width, string note,
        Func<int, int, string> formula) =>
        new(ColumnKind.Helper, header, format, width, note, formula);

    /// <summary>
    /// Width and number format are set on whole columns, so data and formula rows get them without
    /// per-cell styling. Helper headers use dark text on their light fill; the other kinds use
    /// white text.
    /// </summary>
    private static void WriteHeader(IXLWorksheet sheet, IReadOnlyList<Column> columns)
    {
        sheet.Row(1).Height = 45;

        for (int i = 0; i < columns.Count; i++)
        {
            var column = columns[i];
            var cell = sheet.Cell(1, i + 1);
            cell.Value = column.Header;
            cell.Style.Font.SetBold().Alignment.SetWrapText()
                .Alignment.SetVertical(XLAlignmentVerticalValues.Top)
                .Fill.SetBackgroundColor(column.Kind switch
                {
                    ColumnKind.Input => InputHeader,
                    ColumnKind.Formula => FormulaHeader,
                    _ => HelperHeader,
                })
                .Font.SetFontColor(column.Kind == ColumnKind.Helper ? XLColor.FromHtml("#46595B") : XLColor.White);

            if (column.Note is not null)
            {
                cell.CreateComment().AddText(column.Note);
            }

            sheet.Column(i + 1).Width = column.Width;
            if (column.Format is not null)
            {
                sheet.Column(i + 1).Style.NumberFormat.Format = column.Format;
            }
        }
    }

    /// <summary>
    /// Fills rows 2 to rows + 1 of each formula or helper column and wraps each formula in a test
    /// on the key column, so unused rows show an empty string. For example, G5 on the readings
    /// sheet becomes IF($A5="","",IF(ISNUMBER($A4),$A5-$A4,"")). Fill and font apply to the whole
    /// prepared range, including rows without data.
    /// </summary>
    private static void WriteFormulas(IXLWorksheet sheet, IReadOnlyList<Column> columns, int rows, string key = "A")
    {
        for (int i = 0; i < columns.Count; i++)
        {
            var column = columns[i];
            if (column.Formula is null)
            {
                continue;
            }

            for (int r = 2; r <= rows + 1; r++)
            {
                sheet.Cell(r, i + 1).FormulaA1 = $"IF(${key}{r}=\"\",\"\",{column.Formula(r, r - 1)})";
            }

            var range = sheet.Range(2, i + 1, rows + 1, i + 1);
            range.Style.Fill.SetBackgroundColor(column.Kind == ColumnKind.Helper ? HelperFill : FormulaFill);

            if (column.Kind == ColumnKind.Helper)
            {
                range.Style.Font.SetFontColor(MutedText);
            }
        }
    }

    // Summe der Tagessätze bis zum Ablesetag: Stand des geltenden Tarifs plus die Tage seit dessen Stichtag
    // (einschließlich des Ablesetags) mal seinem Satz.
    internal static string Cumulative(int r, string cumulative, string rate) =>
        $"SUM(INDEX({Tariffs}${cumulative}$2:${cumulative}${1 + TariffRows},$AC{r}))" +
        $"+($A{r}-SUM(INDEX({Tariffs}$A$2:$A${1 + TariffRows},$AC{r}))+1)*SUM(INDEX({Tariffs}${rate}$2:${rate}${1 + TariffRows},$AC{r}))";

    /// <summary>
    /// Quotes the sheet name and adds '!', so names with spaces work in A1 references.
    /// </summary>
    private static string Sheet(string name) => $"'{name}'!";

    /// <summary>
    /// Null or empty text becomes a blank cell instead of an empty string.
    /// </summary>
    private static XLCellValue Text(string? text) =>
        string.IsNullOrEmpty(text) ? Blank.Value : text;

    private static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");
    /// <summary>
    /// Header colours per column kind, plus lighter fills for the prepared rows; InputHeader also
    /// colours the summary title and the explanation heading.
    /// </summary>
    private static readonly XLColor InputHeader = XLColor.FromHtml("#14385F");
    private static readonly XLColor FormulaHeader = XLColor.FromHtml("#1D9274");
    private static readonly XLColor FormulaFill = XLColor.FromHtml("#F1F9F7");
    private static readonly XLColor HelperHeader = XLColor.FromHtml("#CFD8D9");
    private static readonly XLColor HelperFill = XLColor.FromHtml("#F7FAF9");
    private static readonly XLColor MutedText = XLColor.FromHtml("#6A7879");

    /// <summary>
    /// Prefixes for cross-sheet references. They use the same ExcelExporter names as the sheets
    /// added in Create, so the formulas resolve.
    /// </summary>
    private static readonly string Readings = Sheet(ExcelExporter.ReadingsSheet);
    private static readonly string Meters = Sheet(ExcelExporter.MetersSheet);
    private static readonly string Tariffs = Sheet(ExcelExporter.TariffsSheet);
    private static readonly string Investments = Sheet(ExcelExporter.InvestmentsSheet);
}
