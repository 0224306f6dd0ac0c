/*
 * Tests that need storage each build their own CoreApp, so no data passes between tests. Within a
 * test, all calls share one database file, so later asserts depend on what earlier saves stored or
 * refused. Saves and changes report through results whose Success and Errors the asserts read;
 * only an unreadable import file is expected to throw. The backup and template tests compare
 * against DemoData for the fixed date through the Content projection. The last test writes the
 * demo database before initialization.
 */
using System.Text;
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using Dalrerix.Core;
using Dalrerix.Core.Calculation;
using Dalrerix.Core.Data;
using Dalrerix.Core.Demo;
using Dalrerix.Core.ImportExport;
using Dalrerix.Core.Models;
using Dalrerix.Core.Services;

namespace Dalrerix.Tests.Core;

/// <summary>Je Job ein Test, durch die Dienste, wie die Seiten sie aufrufen.</summary>
public class CoreJobTests
{
    [Fact]
    public async Task Database_is_migrated_from_an_empty_file()
    {
        using var app = new CoreApp();
        await using var db = await app.Get<IDbContextFactory<AppDbContext>>().CreateDbContextAsync();
        // The model matches the migrations, and a new file ends with exactly one migration applied
        // and none pending.
        Assert.False(db.Database.HasPendingModelChanges());
        Assert.Single(db.Database.GetAppliedMigrations());
        Assert.Empty(db.Database.GetPendingMigrations());
    }

    [Fact]
    public async Task Reading_is_saved_edited_deleted_and_validated()
    {
        using var app = new CoreApp();
        var readings = app.Get<ReadingService>();
        var first = new Reading { Date = new(2024, 1, 1), GridImport = 100, GridExport = 50, Production = 200 };
        var second = new Reading { Date = new(2024, 2, 1, 18, 30, 0), GridImport = 150, GridExport = 80, Production = 300 };
        Assert.True((await readings.SaveAsync(first)).Success);
        Assert.True((await readings.SaveAsync(second)).Success);
        // Saving the same object again after a change updates it; the duplicate check below shows
        // only one reading exists for 01.02.
        second.Production = 310;
        Assert.True((await readings.SaveAsync(second)).Success);
        var stored = await readings.GetAsync(second.Id);
        // The time 18:30 is dropped, so the reading is stored under its date alone.
        Assert.Equal((new DateTime(2024, 2, 1), 310m), (stored!.Date, stored.Production));

        // Today is 15.06.2024 on the fixed clock, so 16.06. is in the future. These readings leave
        // GridImport empty, and each is expected to get exactly one error.
        var future = await readings.SaveAsync(new Reading { Date = CoreApp.Today.AddDays(1), GridExport = 90, Production = 400 });
        Assert.Equal("Das Ablesedatum darf nicht in der Zukunft liegen.", Assert.Single(future.Errors));
        // This clashes with the second reading, whose time was dropped.
        var duplicate = await readings.SaveAsync(new Reading { Date = new(2024, 2, 1), GridExport = 90, Production = 400 });
        Assert.Equal("Für den 01.02.2024 gibt es bereits eine Ablesung.", Assert.Single(duplicate.Errors));
        // Export 70 is below the 80 of the latest earlier reading.
        var falling = await readings.SaveAsync(new Reading { Date = new(2024, 3, 1), GridExport = 70, Production = 400 });
        Assert.StartsWith("Einspeisung ist kleiner als bei der Ablesung vom 01.02.2024.", Assert.Single(falling.Errors));
        // 15.01. lies between the two readings. Export 60 and production 250 fit between them, but
        // import 200 exceeds the later 150, so only that error appears.
        var between = await readings.SaveAsync(new Reading { Date = new(2024, 1, 15), GridImport = 200, GridExport = 60, Production = 250 });
        Assert.Equal("Bezug ist größer als bei der späteren Ablesung vom 01.02.2024.", Assert.Single(between.Errors));

        // Only the second reading remains, so none of the refused saves stored anything.
        await readings.DeleteAsync(first.Id);
        Assert.Equal(second.Id, Assert.Single(await readings.GetAllAsync()).Id);
    }

    [Fact]
    public async Task Meter_change_continues_the_counters_and_can_be_undone()
    {
        using var app = new CoreApp();
        var meters = app.Get<MeterService>();
        var readings = app.Get<ReadingService>();
        await readings.SaveAsync(new Reading { Date = new(2024, 1, 1), GridImport = 1000, GridExport = 0, Production = 0 });
        await readings.SaveAsync(new Reading { Date = new(2024, 2, 1), GridImport = 1100, GridExport = 300, Production = 500 });
        // The first meter takes the earliest reading's date, 01.01.2024, as its installation date;
        // a blank second argument still succeeds.
        Assert.True((await meters.CreateFirstAsync("Alt", " ")).Success);
        Assert.Equal(new DateTime(2024, 1, 1), Assert.Single(await meters.GetAllAsync()).InstalledDate);
        // A first meter can be created only once.
        Assert.False((await meters.CreateFirstAsync("Noch einer", null)).Success);

        // The change is refused because the reading of 01.02. lies on or after 15.01.
        var early = await meters.ChangeAsync(new MeterChange(new(2024, 1, 15), 1050, 200, "Neu", null, 0, 0));
        Assert.StartsWith("Es gibt bereits Ablesungen am oder nach dem 15.01.2024.", Assert.Single(early.Errors));
        // A final export of 250 is below the last reading's 300 kWh.
        var low = await meters.ChangeAsync(new MeterChange(new(2024, 2, 10), 1100, 250, "Neu", null, 0, 0));
        Assert.Equal("Der Schlussstand Einspeisung ist kleiner als die letzte Ablesung (300 kWh).", Assert.Single(low.Errors));
        Assert.True((await meters.ChangeAsync(new MeterChange(new(2024, 2, 10), 1120, 320, "Neu", "X1", 0, 0))).Success);
        // Ein weiterer Wechsel, bevor der neue Zähler abgelesen wurde: dessen Stände, nicht die des alten, sind die Grenze.
        Assert.True((await meters.ChangeAsync(new MeterChange(new(2024, 2, 20), 5, 4, "Noch neuer", null, 0, 0))).Success);
        // Undo removes only the latest change (20.02.), so "Neu" is the current meter again.
        Assert.True((await meters.UndoLatestChangeAsync()).Success);

        var afterChange = new Reading { Date = new(2024, 3, 1), GridImport = 50, GridExport = 30, Production = 600 };
        Assert.True((await readings.SaveAsync(afterChange)).Success);
        // Export is 30 on the new meter plus 320 − 300 = 20 on the old meter up to its final
        // value, giving 50. Import is 50 + (1120 − 1100) = 70. Production is 600 − 500 = 100.
        var period = (await app.Get<CalculationService>().CalculateAsync()).Periods[^1];
        Assert.Equal((true, "Neu", 50m, 70m, 100m), (period.IsMeterChange, period.MeterName, period.GridExport, period.GridImport!.Value, period.Production));

        // With a reading after the change, undo is refused. Once that reading is deleted, undo
        // succeeds and clears the old meter's final values.
        Assert.False((await meters.UndoLatestChangeAsync()).Success);
        await readings.DeleteAsync(afterChange.Id);
        Assert.True((await meters.UndoLatestChangeAsync()).Success);
        var left = Assert.Single(await meters.GetAllAsync());
        Assert.Equal(("Alt", null, null), (left.Name, left.FinalGridImport, left.FinalGridExport));
    }

    [Fact]
    public async Task Tariff_rules()
    {
        using var app = new CoreApp();
        var tariffs = app.Get<TariffService>();
        Assert.Equal("Preise dürfen nicht negativ sein.",
            Assert.Single((await tariffs.SaveAsync(new Tariff { ValidFrom = new(2024, 1, 1), FeedInTariff = -0.1m })).Errors));
        // A price of 32.9 is taken as entered in cents; the message asks for EUR/kWh.
        Assert.StartsWith("Bitte Preise in EUR/kWh eingeben",
            Assert.Single((await tariffs.SaveAsync(new Tariff { ValidFrom = new(2024, 1, 1), ElectricityPrice = 32.9m })).Errors));

        // The time 9:00 is dropped, as the stored ValidFrom below shows.
        var tariff = new Tariff { ValidFrom = new(2024, 1, 1, 9, 0, 0), ElectricityPrice = 0.30m, FeedInTariff = 0.08m };
        Assert.True((await tariffs.SaveAsync(tariff)).Success);
        // A second tariff on the same date is refused. Saving the stored tariff again with a new
        // price counts as an update, not as a clash with itself.
        Assert.Equal("Für den 01.01.2024 ist bereits ein Tarif hinterlegt.",
            Assert.Single((await tariffs.SaveAsync(new Tariff { ValidFrom = new(2024, 1, 1), ElectricityPrice = 0.3m })).Errors));
        tariff.ElectricityPrice = 0.31m;
        Assert.True((await tariffs.SaveAsync(tariff)).Success);
        var stored = Assert.Single(await tariffs.GetAllAsync());
        Assert.Equal((new DateTime(2024, 1, 1), 0.31m), (stored.ValidFrom, stored.ElectricityPrice));

        await tariffs.DeleteAsync(tariff.Id);
        Assert.Empty(await tariffs.GetAllAsync());
    }

    [Fact]
    public async Task Investment_is_saved_updated_and_deleted()
    {
        using var app = new CoreApp();
        var investments = app.Get<InvestmentService>();
        // A name made only of spaces counts as missing.
        Assert.Equal("Bitte eine Bezeichnung angeben.", Assert.Single((await investments.SaveAsync(new Investment { Name = " " })).Errors));

        // The name is trimmed and the time dropped, as the asserts on all[1] show.
        var battery = new Investment { Name = " Speicher ", Amount = 5000, Date = new(2023, 5, 1, 10, 0, 0), Category = InvestmentCategory.Battery };
        await investments.SaveAsync(new Investment { Name = "Anlage", Amount = 12000, Date = new(2023, 4, 1) });
        Assert.True((await investments.SaveAsync(battery)).Success);
        battery.Amount = 5200;
        Assert.True((await investments.SaveAsync(battery)).Success);
        // Two investments remain, so the second save of battery replaced its amount instead of
        // adding a row.
        var all = await investments.GetAllAsync();
        Assert.Equal(["Anlage", "Speicher"], all.Select(i => i.Name));
        Assert.Equal((5200m, new DateTime(2023, 5, 1), InvestmentCategory.Battery), (all[1].Amount, all[1].Date, all[1].Category));

        await investments.DeleteAsync(battery.Id);
        Assert.Single(await investments.GetAllAsync());
    }

    /// <summary>
    /// Investment is 12000 − 1000 subsidy = 11000. At the reading of 01.05.2024, 5000 produced
    /// minus 3000 exported leaves 2000 kWh self-used. That is worth 2000 × 0.30 = 600 €, plus 3000
    /// × 0.08 = 240 € feed-in, giving 840 €.
    /// </summary>
    private static SetupInput Setup() => new()
    {
        CommissioningDate = new(2023, 5, 1), PvSystemCost = 12000, Subsidy = 1000, ElectricityPrice = 0.30m, FeedInTariff = 0.08m,
        InitialGridImport = 500, ReadingDate = new(2024, 5, 1), GridImport = 2500, GridExport = 3000, Production = 5000,
    };

    [Fact]
    public async Task Setup_is_evaluated_and_applied_once()
    {
        using var app = new CoreApp();
        var setup = app.Get<SetupService>();
        var evaluation = await setup.EvaluateAsync(Setup());
        Assert.True(evaluation.IsValid);
        // The planned start reading carries SetupService.StartReadingNote.
        Assert.Equal(SetupService.StartReadingNote, evaluation.Plan.StartReading?.Notes);
        Assert.Equal((11000m, 840m), (evaluation.Preview.TotalInvestment, evaluation.Preview.TotalBenefit));

        Assert.True((await setup.ApplyAsync(Setup())).Success);
        var status = await setup.GetStatusAsync();
        // Applying stores the start reading plus the given one, one tariff, one meter with initial
        // import 500, and two investments. The dashboard then shows the 840 € from the preview.
        Assert.Equal((2, 1, 1, 2), (status.ReadingCount, status.Tariffs.Count, status.Meters.Count, status.Investments.Count));
        Assert.Equal(500m, status.Meters[0].InitialGridImport);
        Assert.Equal(840m, (await app.Get<CalculationService>().GetDashboardAsync()).TotalBenefit);
        // A second apply is refused.
        Assert.StartsWith("Dalrerix ist bereits eingerichtet", Assert.Single((await setup.ApplyAsync(Setup())).Errors));
    }

    [Theory]
    [InlineData("future", "Die Inbetriebnahme darf nicht in der Zukunft liegen.")]
    [InlineData("early", "Die Ablesung muss am oder nach der Inbetriebnahme (01.05.2023) liegen.")]
    [InlineData("cent", "Strompreis und Vergütung bitte in Cent pro kWh eintragen (z. B. 32,9 ct).")]
    [InlineData("partial", "Bitte bei der Ablesung mindestens Einspeisung (2.8.0) und Produktion eintragen.")]
    [InlineData("falling", "Einspeisung ist kleiner als bei der Ablesung vom 01.05.2023. Falls der Zähler getauscht wurde, bitte zuerst den Zählerwechsel erfassen.")]
    public async Task Setup_rejects_wrong_input(string fault, string error)
    {
        using var app = new CoreApp();
        var input = Setup();
        // Each case changes one field of the valid input; the expected error must be among the
        // errors, not necessarily the only one.
        switch (fault)
        {
            case "future": input.CommissioningDate = CoreApp.Today.AddDays(1); input.ReadingDate = null; break;
            // April 2023 lies before commissioning on 01.05.2023.
            case "early": input.ReadingDate = new(2023, 4, 1); break;
            case "cent": input.ElectricityPrice = 32.9m; break;
            // Production is given but export is missing, so the reading counts as partial.
            case "partial": input.GridExport = null; break;
            // An initial export of 3500 above the reading's 3000 is a falling counter against the
            // start reading, dated at commissioning on 01.05.2023.
            case "falling": input.InitialGridExport = 3500; break;
        }
        Assert.Contains(error, (await app.Get<SetupService>().EvaluateAsync(input)).Errors);
    }

    [Fact]
    public void Setup_without_reading_or_tariff_writes_only_the_start()
    {
        // BuildPlan is static and takes the status and today directly, so no database is needed. A
        // reading date without counter values or prices yields no tariff and only the start
        // reading on the commissioning date.
        var plan = SetupService.BuildPlan(new SetupInput { CommissioningDate = new(2024, 3, 1), ReadingDate = CoreApp.Today },
            new SetupStatus(0, [], [], []), CoreApp.Today);
        Assert.Null(plan.Tariff);
        Assert.Equal(new DateTime(2024, 3, 1), Assert.Single(plan.Readings).Date);
    }

    private static ImportData Demo()
    {
        // Demo data for the fixed date, copied into ImportData as if read from a file.
        var demo = DemoData.Create(CoreApp.Today);
        var data = new ImportData { Format = "Demo" };
        data.Readings.AddRange(demo.Readings);
        data.Meters.AddRange(demo.Meters);
        data.Tariffs.AddRange(demo.Tariffs);
        data.Investments.AddRange(demo.Investments);
        return data;
    }

    /// <summary>
    /// Drops Ids and sorts readings, tariffs and investments while meters keep their list order, so
    /// two data sets compare by content, notes and meter final values included.
    /// </summary>
    private static object Content(ImportData d) => (
        d.Readings.OrderBy(r => r.Date).Select(r => (r.Date, r.GridImport, r.GridExport, r.Production, r.Notes)).ToList(),
        d.Meters.Select(m => (m.Name, m.MeterNumber, m.InstalledDate, m.InitialGridImport, m.InitialGridExport, m.FinalGridImport, m.FinalGridExport)).ToList(),
        d.Tariffs.OrderBy(t => t.ValidFrom).Select(t => (t.ValidFrom, t.ElectricityPrice, t.FeedInTariff, t.ProviderName, t.Notes)).ToList(),
        d.Investments.OrderBy(i => i.Amount).Select(i => (i.Name, i.Amount, i.Date, i.Category, i.Notes)).ToList());

    [Fact]
    public async Task Excel_backup_export_then_import_gives_the_same_data()
    {
        using var app = new CoreApp();
        var transfer = app.Get<DataTransferService>();
        // A new database has no data; a single meter with no readings already counts as data.
        Assert.False(await transfer.HasDataAsync());
        await app.Get<MeterService>().CreateFirstAsync("Mein Zähler", null);
        Assert.True(await transfer.HasDataAsync());
        var demo = Demo();
        // Marking the newest reading as imported checks that Source survives the round trip.
        demo.Readings[^1].Source = ReadingSource.Import;
        Assert.True((await transfer.ReplaceAllAsync(demo)).Success);
        var before = await app.Get<CalculationService>().GetDashboardAsync();

        // The exported workbook is read back as BackupFormat and holds exactly the demo content.
        var imported = transfer.ReadImportFile(new MemoryStream(await transfer.ExportExcelAsync()));
        Assert.Equal(ExcelImporter.BackupFormat, imported.Format);
        Assert.Equal(Content(Demo()), Content(imported));
        Assert.Equal(ReadingSource.Import, imported.Readings.OrderBy(r => r.Date).Last().Source);

        // Importing the exported data again leaves benefit and investment unchanged.
        Assert.True((await transfer.ReplaceAllAsync(imported)).Success);
        var after = await app.Get<CalculationService>().GetDashboardAsync();
        Assert.Equal((before.TotalBenefit, before.TotalInvestment), (after.TotalBenefit, after.TotalInvestment));

        // A second reading on an existing date makes ReplaceAll refuse the file with one error.
        imported.Readings.Add(new Reading { Date = imported.Readings[0].Date });
        Assert.StartsWith("Die Datei enthält mehrere Ablesungen", Assert.Single((await transfer.ReplaceAllAsync(imported)).Errors));
        imported.Readings.RemoveAt(imported.Readings.Count - 1);
        imported.Meters.Add(new Meter { Name = "Doppelt", InstalledDate = imported.Meters[0].InstalledDate });
        Assert.StartsWith("Die Datei enthält mehrere Zähler", Assert.Single((await transfer.ReplaceAllAsync(imported)).Errors));
        imported.Tariffs.Add(new Tariff { ValidFrom = imported.Tariffs[0].ValidFrom });
        Assert.StartsWith("Die Datei enthält mehrere Tarife", Assert.Single((await transfer.ReplaceAllAsync(imported)).Errors));
        // After the refused imports the benefit is unchanged, so those calls stored nothing.
        Assert.Equal(before.TotalBenefit, (await app.Get<CalculationService>().GetDashboardAsync()).TotalBenefit);
    }

    [Fact]
    public async Task Csv_export_lists_each_period()
    {
        using var app = new CoreApp();
        var data = new ImportData { Format = "Test" };
        data.Readings.Add(new Reading { Date = new(2024, 1, 1), GridImport = 0, GridExport = 0, Production = 0 });
        data.Readings.Add(new Reading { Date = new(2024, 1, 11), GridImport = 50, GridExport = 40, Production = 100 });
        data.Tariffs.Add(new Tariff { ValidFrom = new(2024, 1, 1), ElectricityPrice = 0.30m, FeedInTariff = 0.08m });
        await app.Get<DataTransferService>().ReplaceAllAsync(data);

        var bytes = await app.Get<DataTransferService>().ExportCsvAsync();
        // The file starts with the 3-byte UTF-8 preamble, which is cut off before decoding.
        Assert.Equal(Encoding.UTF8.GetPreamble(), bytes[..3]);
        var lines = Encoding.UTF8.GetString(bytes[3..]).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        // There are three lines: the header, the first reading and the period up to 11.01. Fields
        // use semicolons and decimal commas.
        Assert.Equal(3, lines.Length);
        Assert.StartsWith("Datum;Zähler;Tage;Bezug kWh;", lines[0]);
        // Self-consumption is 100 − 40 = 60. The 54,5 matches 60 / (60 + 50) %. Per day, 100 / 10
        // = 10,00. Savings are 60 × 0,30 = 18,00 and feed-in 40 × 0,08 = 3,20, giving 21,20 in
        // total, 2,12 per day and 21,20 cumulative.
        Assert.Equal("11.01.2024;;10;50,0;40,0;100,0;60,0;60,0;54,5;10,00;0,3000;0,0800;18,00;3,20;21,20;2,12;21,20", lines[2]);
    }

    [Fact]
    public async Task Template_is_imported_with_its_sample_data()
    {
        using var app = new CoreApp();
        var transfer = app.Get<DataTransferService>();
        // The template reads back as TemplateFormat, without warnings, with sample data equal to
        // the demo data for the fixed date.
        var imported = transfer.ReadImportFile(new MemoryStream(transfer.CreateTemplate()));
        Assert.Equal(ExcelImporter.TemplateFormat, imported.Format);
        Assert.Equal(Content(Demo()), Content(imported));
        Assert.Empty(imported.Warnings);
    }

    [Fact]
    public async Task Legacy_sheet_is_imported_with_meter_change_tariffs_and_investments()
    {
        using var book = new XLWorkbook();
        var sheet = book.AddWorksheet("PV");
        // The legacy layout has a header row, a date, three counters, and formulas for monthly
        // savings and cumulative feed-in from which the prices are to be recovered.
        string[] header = ["Datum", "Zählerstand", "Einspeisung", "Produktion", "Ersparnis Monat", "Vergütung gesamt"];
        for (int c = 0; c < header.Length; c++) sheet.Cell(1, c + 1).Value = header[c];
        (DateTime Date, double Import, double Export, double Production, string Price, string Fit)[] rows =
        [
            (new(2023, 1, 1), 1000, 0, 0, "0*0,3", "0*0,08"),
            (new(2023, 2, 1), 1100, 300, 500, "(D3-D2-(C3-C2))*0.3", "F2+(C3-C2)*0.08"),
            (new(2023, 3, 1), 50, 30, 600, "(D4-D3-C4)*0.35", "F3+C4*0.08"),
        ];
        // In row 4 import falls from 1100 to 50, and its formulas use C4 alone instead of C4 − C3,
        // as if the counters restarted at zero.
        for (int r = 0; r < rows.Length; r++)
        {
            sheet.Cell(r + 2, 1).Value = rows[r].Date;
            sheet.Cell(r + 2, 2).Value = rows[r].Import;
            sheet.Cell(r + 2, 3).Value = rows[r].Export;
            sheet.Cell(r + 2, 4).Value = rows[r].Production;
            sheet.Cell(r + 2, 5).FormulaA1 = rows[r].Price;
            sheet.Cell(r + 2, 6).FormulaA1 = rows[r].Fit;
        }
        sheet.Cell(3, 7).Value = "Wechselrichter getauscht";
        // Row 5 holds a "Summe" label, and row 6 holds a date without values that the warnings
        // expect to be skipped.
        sheet.Cell(5, 1).Value = "Summe";
        sheet.Cell(6, 1).Value = new DateTime(2023, 4, 1);
        var costs = book.AddWorksheet("Kosten");
        costs.Cell(1, 1).Value = "Position";
        (string Name, double Amount)[] items = [("PV-Module", 12000), ("Speicher", 5000), ("Förderung Stadt", -1000)];
        for (int r = 0; r < items.Length; r++) { costs.Cell(r + 2, 1).Value = items[r].Name; costs.Cell(r + 2, 2).Value = items[r].Amount; }
        using var file = new MemoryStream();
        book.SaveAs(file);
        // Rewinds the stream so the importer reads from its start.
        file.Position = 0;

        using var app = new CoreApp();
        var data = app.Get<DataTransferService>().ReadImportFile(file);
        Assert.Equal(ExcelImporter.LegacyFormat, data.Format);
        Assert.Equal([(1000m, 0m, ReadingSource.Import), (1100m, 300m, ReadingSource.Import), (50m, 30m, ReadingSource.Import)],
            data.Readings.Select(r => (r.GridImport!.Value, r.GridExport, r.Source)));
        // The reading after the drop gets the note "Zählerwechsel", and a second meter is
        // installed on 01.03.2023.
        Assert.Equal("Zählerwechsel", data.Readings[2].Notes);
        Assert.Equal([new DateTime(2023, 1, 1), new DateTime(2023, 3, 1)], data.Meters.Select(m => m.InstalledDate));
        // Prices come from the formula factors. The 0.35 of the 01.03. row starts on 02.02., the
        // day after the previous reading.
        Assert.Equal([(new DateTime(2023, 1, 1), 0.3m, 0.08m), (new DateTime(2023, 2, 2), 0.35m, 0.08m)],
            data.Tariffs.Select(t => (t.ValidFrom, t.ElectricityPrice, t.FeedInTariff)));
        Assert.Equal([InvestmentCategory.PvSystem, InvestmentCategory.Battery, InvestmentCategory.Subsidy], data.Investments.Select(i => i.Category));
        Assert.Contains(data.Warnings, w => w.StartsWith("Zeile 6 (01.04.2023) übersprungen"));
        Assert.Contains(data.Warnings, w => w.StartsWith("Zählerwechsel am 01.03.2023 erkannt."));

        // Three bytes that form no workbook throw ImportException.
        Assert.Throws<ImportException>(() => app.Get<DataTransferService>().ReadImportFile(new MemoryStream([1, 2, 3])));
    }

    [Fact]
    public async Task Demo_data_gives_a_full_dashboard()
    {
        // The database is not yet initialized, so DemoData can write the file first and
        // initialization then runs on it.
        using var app = new CoreApp(initialize: false);
        await DemoData.WriteAsync(app.DatabasePath, CoreApp.Today);
        app.Services.InitializeDalrerixDatabase();
        var dashboard = await app.Get<CalculationService>().GetDashboardAsync();

        Assert.True(dashboard.HasData);
        Assert.Equal((new DateTime(2020, 11, 20), new DateTime(2024, 5, 31)), (dashboard.FirstDate, dashboard.LastDate));
        Assert.Equal(18100m, dashboard.TotalInvestment);
        Assert.Equal("Ø der letzten 12 Monate", dashboard.ForecastBasis);
        // November 2020 through May 2024 is 2 + 36 + 5 = 43 months.
        Assert.Equal(43, dashboard.Months.Count);
        Assert.NotNull(dashboard.Records?.BestYear);
        Assert.NotNull(dashboard.Records.BestAutarkyMonth);
        // The last month, May 2024, is compared with May 2023.
        Assert.Equal(new DateTime(2023, 5, 1), dashboard.LastMonth?.PreviousYear?.Start);
        Assert.NotNull(dashboard.YearToDate?.PreviousYear);
    }
}
