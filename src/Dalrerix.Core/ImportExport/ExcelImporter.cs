/*
 * Reads a PV workbook from a stream into ImportData and collects warnings for values it skips.
 * Read opens the workbook, picks the backup/template path when both the readings and tariffs
 * sheets exist, and otherwise takes the legacy path. The legacy path finds a sheet by its header
 * names and turns each dated row into a reading, starting a new meter whenever the values jump
 * back. It also records the price factor from each row's formulas, then turns those factors into
 * tariffs and reads investments. The backup path maps fixed column positions per sheet, and both
 * paths share the German-culture date and number parsers below.
 */
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Dalrerix.Core.Models;

namespace Dalrerix.Core.ImportExport;

/// <summary>
/// Liest Excel-Dateien mit PV-Ablesungen ein:
/// 1) die bestehende Tabelle (Spalten Datum, Zählerstand, Einspeisung, Produktion, Vergütung, …, inkl. Zählerwechsel),
/// 2) Dalrerix-Backups (ein Tabellenblatt je Bereich),
/// 3) die neue Dalrerix-Tabelle (Blatt "Kennzahlen"). Beim Backup sind die Blätter "Ablesungen" und "Tarife" Pflicht, weitere Blätter sind optional.
/// Der Import liefert Warnungen (übersprungene Werte).
/// </summary>
public static partial class ExcelImporter
{
    /// <summary>
    /// Stored in ImportData.Format so the caller can tell which of the three paths read the file.
    /// </summary>
    public const string LegacyFormat = "Bestehende PV-Excel-Tabelle";
    public const string BackupFormat = "Dalrerix-Backup";
    public const string TemplateFormat = "Dalrerix-Tabelle";

    /// <summary>
    /// Used for text cells, so "1.234,5" parses as 1234.5.
    /// </summary>
    private static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");

    public static ImportData Read(Stream stream, DateTime today)
    {
        XLWorkbook workbook;
        // Any failure while opening becomes an ImportException with a user message, and the
        // original exception is not kept.
        try
        {
            workbook = new XLWorkbook(stream);
        }
        catch (Exception)
        {
            throw new ImportException("Die Datei konnte nicht als Excel-Arbeitsmappe (.xlsx) gelesen werden.");
        }
        // All values are copied into ImportData before the workbook is disposed at the end of this
        // block.
        using (workbook)
        {
            // The template is told apart from a plain backup only by the extra summary sheet; a
            // workbook lacking either required sheet falls through to the legacy reader.
            if (workbook.TryGetWorksheet(ExcelExporter.ReadingsSheet, out _) && workbook.TryGetWorksheet(ExcelExporter.TariffsSheet, out _))
            {
                return ReadBackup(workbook, workbook.TryGetWorksheet(ExcelTemplate.SummarySheet, out _) ? TemplateFormat : BackupFormat);
            }
            return ReadLegacy(workbook, today);
        }
    }

    private static ImportData ReadLegacy(XLWorkbook workbook, DateTime today)
    {
        // Headers must match exactly after trimming and lowercasing, and the first sheet with all
        // three headers wins.
        IXLWorksheet sheet = workbook.Worksheets.FirstOrDefault(ws =>
                FindColumn(ws, "datum") is not null && FindColumn(ws, "einspeisung") is not null && FindColumn(ws, "produktion") is not null)
            ?? throw new ImportException("Kein Tabellenblatt mit den Spalten \"Datum\", \"Einspeisung\" und \"Produktion\" gefunden.");

        int dateColumn = FindColumn(sheet, "datum")!.Value;
        int feedInColumn = FindColumn(sheet, "einspeisung") ?? throw new ImportException("Spalte \"Einspeisung\" fehlt.");
        int productionColumn = FindColumn(sheet, "produktion")!.Value;
        // Optional columns are null when their header is absent, and the values that depend on
        // them then stay null.
        int? meterColumn = FindColumn(sheet, "zählerstand");
        int? savingsColumn = FindColumn(sheet, "ersparnis monat");
        int? feedInRevenueColumn = FindColumn(sheet, "vergütung gesamt");

        var data = new ImportData { Format = LegacyFormat };
        var rates = new List<(DateTime Date, decimal? Price, decimal? Fit)>();
        Meter? meter = null;
        Reading? previous = null;
        decimal? lastMeterStand = null;

        // Row 1 is the header, so data starts at row 2; an empty sheet gives lastRow 1 and the
        // loop does not run.
        int lastRow = sheet.LastRowUsed()?.RowNumber() ?? 1;
        for (int row = 2; row <= lastRow; row++)
        {
            DateTime? date = GetDate(sheet.Cell(row, dateColumn));
            if (date is null)
            {
                continue; // Leer- und Hinweiszeilen
            }
            decimal? feedIn = GetDecimal(sheet.Cell(row, feedInColumn));
            decimal? produced = GetDecimal(sheet.Cell(row, productionColumn));
            if (feedIn is null || produced is null)
            {
                data.Warnings.Add($"Zeile {row} ({Format(date.Value)}) übersprungen: Einspeisung oder Produktion fehlt.");
                continue;
            }

            // The meter column becomes GridImport; the header name is matched literally as given.
            decimal? gridImport = meterColumn is int column ? GetDecimal(sheet.Cell(row, column)) : null;
            var reading = new Reading
            {
                Date = date.Value.Date,
                GridImport = gridImport,
                GridExport = feedIn.Value,
                Production = produced.Value,
                Source = ReadingSource.Import,
            };

            // Zählerwechsel: Einspeisung fällt, der Verbrauchszählerstand sinkt ODER die Zeile erwähnt einen Zählerwechsel.
            bool meterChange = previous is not null
                && (reading.GridExport < previous.GridExport
                    || (reading.GridImport is not null && lastMeterStand is not null && reading.GridImport < lastMeterStand)
                    || RowMentionsMeterChange(sheet.Row(row)));

            // The first accepted row always creates "Zähler 1", and each detected change adds the
            // next number and installs it on that row's date. For example, if the feed-in drops
            // from 5200 to 120, a new meter starts.
            if (meter is null || meterChange)
            {
                meter = new Meter
                {
                    Name = $"Zähler {data.Meters.Count + 1}",
                    InstalledDate = reading.Date,
                };
                data.Meters.Add(meter);
                if (meterChange)
                {
                    reading.Notes = "Zählerwechsel";
                    data.Warnings.Add($"Zählerwechsel am {Format(reading.Date)} erkannt. Der Ausbaustand des alten Zählers ist in der Excel "
                        + $"nicht enthalten – es wird die letzte Ablesung vom {Format(previous!.Date)} verwendet. "
                        + "Den genauen Ausbaustand können Sie unter Einstellungen › Zähler nachtragen.");
                }
            }

            data.Readings.Add(reading);
            // A rate pair is added for every accepted row, even when both values are null, so
            // BuildTariffs can carry earlier values forward row by row.
            rates.Add((reading.Date, RateFromFormula(sheet, row, savingsColumn), RateFromFormula(sheet, row, feedInRevenueColumn)));
            previous = reading;
            // Blank meter cells leave the last known reading unchanged, so a gap does not hide a
            // later drop.
            if (gridImport is not null)
            {
                lastMeterStand = gridImport;
            }
        }

        if (data.Readings.Count == 0)
        {
            throw new ImportException("In der Tabelle wurden keine Ablesungen gefunden.");
        }

        // Investments take the first reading's date because the legacy sheet holds no dates for
        // them.
        BuildTariffs(data, rates);
        ReadLegacyInvestments(workbook, data, data.Readings[0].Date);
        return data;
    }

    /// <summary>Baut <see cref="Tariff"/>e aus der je Zeile berechneten Tarifhöhe. Ein neuer Tarif entsteht nur, wenn sich Preis oder Vergütung ändert.</summary>
    private static void BuildTariffs(ImportData data, List<(DateTime Date, decimal? Price, decimal? Fit)> rates)
    {
        // A missing price or rate in a row is filled from the previous row. Trace: (1st, 0.30,
        // 0.08) creates a tariff from the 1st; (10th, null, null) carries both values over and
        // adds nothing; (20th, 0.32, 0.08) creates a tariff valid from the 11th, the day after the
        // previous row.
        decimal? lastPrice = null, lastFit = null;
        DateTime? lastDate = null;
        foreach ((DateTime date, decimal? price, decimal? fit) in rates)
        {
            decimal? usedPrice = price ?? lastPrice;
            decimal? usedFit = fit ?? lastFit;
            // No tariff is created until both values are known, and afterwards only when one of
            // them changes.
            if (usedPrice is not null && usedFit is not null && (usedPrice != lastPrice || usedFit != lastFit))
            {
                data.Tariffs.Add(new Tariff
                {
                    ValidFrom = data.Tariffs.Count == 0 || lastDate is null ? date : lastDate.Value.AddDays(1),
                    ElectricityPrice = usedPrice.Value,
                    FeedInTariff = usedFit.Value,
                    Notes = "Aus Excel-Formeln übernommen",
                });
            }
            lastPrice = usedPrice;
            lastFit = usedFit;
            lastDate = date;
        }
        if (data.Tariffs.Count == 0)
        {
            data.Warnings.Add("Strompreis und Einspeisevergütung konnten nicht aus den Formeln gelesen werden. Bitte Tarife manuell anlegen.");
        }
    }

    private static void ReadLegacyInvestments(XLWorkbook workbook, ImportData data, DateTime defaultDate)
    {
        // The investment sheet is found only by the text "position" in cell A1, compared after
        // trimming and lowercasing.
        IXLWorksheet? sheet = workbook.Worksheets.FirstOrDefault(ws => Normalize(ws.Cell(1, 1).GetString()) == "position");
        if (sheet is null)
        {
            data.Warnings.Add("Kein Blatt mit Investitionen (Spalte \"Position\") gefunden – bitte Investitionen manuell erfassen.");
            return;
        }
        int lastRow = sheet.LastRowUsed()?.RowNumber() ?? 1;
        for (int row = 2; row <= lastRow; row++)
        {
            string name = sheet.Cell(row, 1).GetString().Trim();
            // The first row without a name ends the list, so any later rows are ignored.
            if (name.Length == 0)
            {
                break;
            }
            decimal? amount = GetDecimal(sheet.Cell(row, 2));
            if (amount is null)
            {
                continue; // Zeile ohne Betrag
            }
            data.Investments.Add(new Investment
            {
                Name = name,
                Amount = amount.Value,
                Date = defaultDate,
                Category = GuessCategory(name, amount.Value),
            });
        }
    }

    /// <summary>
    /// The checks run in order, so a negative amount or a subsidy word wins over every other word;
    /// "Förderung Speicher" becomes Subsidy. Words are matched as substrings, so any name
    /// containing "ems" or "pv" matches.
    /// </summary>
    private static InvestmentCategory GuessCategory(string name, decimal amount)
    {
        string lower = name.ToLowerInvariant();
        if (amount < 0 || lower.Contains("förder") || lower.Contains("zuschuss"))
        {
            return InvestmentCategory.Subsidy;
        }
        if (lower.Contains("batter") || lower.Contains("speicher"))
        {
            return InvestmentCategory.Battery;
        }
        if (lower.Contains("energiemanager") || lower.Contains("ems"))
        {
            return InvestmentCategory.EnergyManager;
        }
        if (lower.Contains("pv") || lower.Contains("photovoltaik") || lower.Contains("solar"))
        {
            return InvestmentCategory.PvSystem;
        }
        return InvestmentCategory.Other;
    }

    /// <summary>
    /// Columns are read by position in the export's layout. Blank export, production, price, tariff
    /// and amount cells become 0, and an unreadable date in any sheet aborts the whole import.
    /// </summary>
    private static ImportData ReadBackup(XLWorkbook workbook, string format)
    {
        var data = new ImportData { Format = format };
        foreach (IXLRow row in DataRows(workbook.Worksheet(ExcelExporter.ReadingsSheet)))
        {
            // The source is matched by enum name and falls back to Import when it is unknown or
            // empty.
            data.Readings.Add(new Reading
            {
                Date = RequireDate(row.Cell(1), ExcelExporter.ReadingsSheet),
                GridImport = GetDecimal(row.Cell(2)),
                GridExport = GetDecimal(row.Cell(3)) ?? 0m,
                Production = GetDecimal(row.Cell(4)) ?? 0m,
                Source = Enum.TryParse(row.Cell(5).GetString(), out ReadingSource source) ? source : ReadingSource.Import,
                Notes = NullIfEmpty(row.Cell(6).GetString()),
            });
        }
        // The meters and investments sheets are optional and are skipped when absent.
        if (workbook.TryGetWorksheet(ExcelExporter.MetersSheet, out var meters))
        {
            foreach (IXLRow row in DataRows(meters))
            {
                data.Meters.Add(new Meter
                {
                    Name = row.Cell(1).GetString(),
                    MeterNumber = NullIfEmpty(row.Cell(2).GetString()),
                    InstalledDate = RequireDate(row.Cell(3), ExcelExporter.MetersSheet),
                    InitialGridImport = GetDecimal(row.Cell(4)) ?? 0m,
                    InitialGridExport = GetDecimal(row.Cell(5)) ?? 0m,
                    FinalGridImport = GetDecimal(row.Cell(6)),
                    FinalGridExport = GetDecimal(row.Cell(7)),
                });
            }
        }
        // Worksheet would throw if this sheet were missing, but Read has already checked that it
        // exists.
        foreach (IXLRow row in DataRows(workbook.Worksheet(ExcelExporter.TariffsSheet)))
        {
            data.Tariffs.Add(new Tariff
            {
                ValidFrom = RequireDate(row.Cell(1), ExcelExporter.TariffsSheet),
                ElectricityPrice = GetDecimal(row.Cell(2)) ?? 0m,
                FeedInTariff = GetDecimal(row.Cell(3)) ?? 0m,
                ProviderName = NullIfEmpty(row.Cell(4).GetString()),
                Notes = NullIfEmpty(row.Cell(5).GetString()),
            });
        }
        if (workbook.TryGetWorksheet(ExcelExporter.InvestmentsSheet, out var investments))
        {
            foreach (IXLRow row in DataRows(investments))
            {
                InvestmentCategory category = InvestmentCategoryExtensions.FromDisplayName(row.Cell(4).GetString());
                data.Investments.Add(new Investment
                {
                    Name = row.Cell(1).GetString(),
                    Amount = GetDecimal(row.Cell(2)) ?? 0m,
                    Date = RequireDate(row.Cell(3), ExcelExporter.InvestmentsSheet),
                    Category = category,
                    Notes = NullIfEmpty(row.Cell(5).GetString()),
                });
            }
        }
        return data;
    }

    /// <summary>
    /// Skips the header and every row whose first cell is blank or only whitespace, so a row counts
    /// only when its key column is filled.
    /// </summary>
    private static IEnumerable<IXLRow> DataRows(IXLWorksheet sheet)
    {
        return sheet.RowsUsed().Where(r => r.RowNumber() > 1 && !r.Cell(1).Value.IsBlank && r.Cell(1).GetString().Trim().Length > 0);
    }

    private static int? FindColumn(IXLWorksheet sheet, string header)
    {
        // A header row with no used cells gives 0, so the loop does not run and the result is
        // null.
        int lastColumn = sheet.Row(1).LastCellUsed()?.Address.ColumnNumber ?? 0;
        for (int column = 1; column <= lastColumn; column++)
        {
            if (Normalize(sheet.Cell(1, column).GetString()) == header)
            {
                return column;
            }
        }
        return null;
    }

    private static bool RowMentionsMeterChange(IXLRow row)
    {
        // Both words must appear in the same text cell, in any case; "Zählerwechsel" contains
        // both.
        return row.CellsUsed().Any(c => c.DataType == XLDataType.Text && c.GetString().Contains("wechsel", StringComparison.OrdinalIgnoreCase)
            && c.GetString().Contains("zähler", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Liest die Tarifhöhe aus dem Faktor am Ende der Excel-Formel der Spalte, z.B. (D3-D2)*0,2531 → 0,2531.</summary>
    private static decimal? RateFromFormula(IXLWorksheet sheet, int row, int? column)
    {
        if (column is null)
        {
            return null;
        }
        IXLCell cell = sheet.Cell(row, column.Value);
        if (!cell.HasFormula)
        {
            return null;
        }
        // Only a factor at the very end of the formula counts, so "=(D3-D2)*0,2531" yields 0,2531,
        // while a formula with nothing after its last factor being a number yields null.
        Match match = TrailingFactor().Match(cell.FormulaA1);
        if (!match.Success)
        {
            return null;
        }
        // The regex allows only digits with at most one separator, so this parse cannot fail once
        // the comma is turned into a dot.
        return decimal.Parse(match.Groups[1].Value.Replace(',', '.'), CultureInfo.InvariantCulture);
    }

    private static DateTime? GetDate(IXLCell cell)
    {
        XLCellValue value = cell.Value;
        if (value.IsDateTime)
        {
            return value.GetDateTime();
        }
        if (value.IsNumber)
        {
            double number = value.GetNumber();
            // Numbers outside this open range are not treated as serial dates and give null.
            if (number > 1 && number < 2958466)
            {
                return DateTime.FromOADate(number);
            }
        }
        // Text dates use the German order, such as "dd.MM.yyyy".
        if (value.IsText && DateTime.TryParse(value.GetText(), German, DateTimeStyles.None, out DateTime parsed))
        {
            return parsed;
        }
        return null;
    }

    private static DateTime RequireDate(IXLCell cell, string sheet)
    {
        // The message names the sheet and the cell address so the user can find the bad value.
        return GetDate(cell) ?? throw new ImportException($"Ungültiges Datum in Blatt \"{sheet}\", Zelle {cell.Address}.");
    }

    private static decimal? GetDecimal(IXLCell cell)
    {
        XLCellValue value = cell.Value;
        if (value.IsNumber)
        {
            return ToDecimal(value.GetNumber());
        }
        if (value.IsText && decimal.TryParse(value.GetText(), NumberStyles.Number, German, out decimal parsed))
        {
            return parsed;
        }
        return null;
    }

    /// <summary>Exakte Dezimalumrechnung über die kurze Roundtrip-Darstellung des double-Werts.</summary>
    private static decimal ToDecimal(double number)
    {
        // Goes through the shortest round-trip string, so 0.1 becomes exactly 0.1m rather than the
        // double's binary expansion.
        return decimal.Parse(number.ToString("R", CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    private static string Normalize(string text)
    {
        return text.Trim().ToLowerInvariant();
    }

    private static string? NullIfEmpty(string text)
    {
        // Whitespace-only text also becomes null, but non-empty text is kept untrimmed.
        return string.IsNullOrWhiteSpace(text) ? null : text;
    }

    private static string Format(DateTime date)
    {
        return date.ToString("dd.MM.yyyy", German);
    }

    /// <summary>
    /// Matches an asterisk, optional spaces, digits with an optional single "." or "," fraction,
    /// then optional spaces to the end; group 1 is the number.
    /// </summary>
    [GeneratedRegex(@"\*\s*([0-9]+(?:[.,][0-9]+)?)\s*$")]
    private static partial Regex TrailingFactor();
}
