/*
 * Connects the database with the Excel and CSV import and export. Each method opens its own
 * short-lived context from the factory. On import, `ReadImportFile` parses the file and collects
 * warnings, and the caller then hands the `ImportData` to `ReplaceAllAsync`, which swaps the
 * contents of all four tables at once. The exports load the tables without tracking, run
 * `PvCalculator` and pass the result to the matching exporter. The clock only supplies the local
 * date for parsing and for the template.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Dalrerix.Core.Calculation;
using Dalrerix.Core.Data;
using Dalrerix.Core.Models;
using Dalrerix.Core.Services;

namespace Dalrerix.Core.ImportExport;

/// <summary>Bindeglied zwischen Datenbank und Excel-Paketen; vermeidet doppelten Code in der UI.</summary>
public sealed class DataTransferService(
    IDbContextFactory<AppDbContext> dbFactory,
    TimeProvider clock)
{
    public ImportData ReadImportFile(Stream stream)
    {
        // Today's local date, with the time stripped, is handed to the importer.
        ImportData data = ExcelImporter.Read(stream, clock.GetLocalNow().Date);
        // The calculation runs only to collect its warnings, so they are known before anything is
        // saved. Its other results are discarded.
        data.Warnings.AddRange(PvCalculator.Calculate(
            data.Readings, data.Meters, data.Tariffs).Warnings);
        return data;
    }

    /// <summary>
    /// The `||` operators short-circuit, so the remaining queries are skipped as soon as one table
    /// has a row.
    /// </summary>
    public async Task<bool> HasDataAsync()
    {
        await using AppDbContext db = await dbFactory.CreateDbContextAsync();
        return await db.Readings.AnyAsync() || await db.Investments.AnyAsync()
            || await db.Tariffs.AnyAsync() || await db.Meters.AnyAsync();
    }

    /// <summary>
    /// Ersetzt sämtliche Ablesungen, Zähler, Tarife und Investitionen durch den Inhalt der Datei –
    /// bewusst atomar in einer Transaktion, weil eine halb importierte Datei die
    /// Rechenbasis verfälscht.
    /// </summary>
    public async Task<SaveResult> ReplaceAllAsync(ImportData data)
    {
        // Readings, tariffs and meters are each grouped by calendar day, so two entries on the
        // same date at different times count as duplicates. Only the first duplicate group is
        // reported. All checks run before a context is opened, so a rejected file leaves the
        // database untouched.
        var duplicate = data.Readings.GroupBy(r => r.Date.Date).FirstOrDefault(g => g.Count() > 1);
        if (duplicate != null)
            return SaveResult.Fail($"Die Datei enthält mehrere Ablesungen für den {duplicate.Key:dd.MM.yyyy}.");
        var duplicateTariff = data.Tariffs.GroupBy(t => t.ValidFrom.Date).FirstOrDefault(g => g.Count() > 1);
        if (duplicateTariff != null)
            return SaveResult.Fail($"Die Datei enthält mehrere Tarife ab dem {duplicateTariff.Key:dd.MM.yyyy}.");
        var duplicateMeter = data.Meters.GroupBy(m => m.InstalledDate.Date).FirstOrDefault(g => g.Count() > 1);
        if (duplicateMeter != null)
            return SaveResult.Fail($"Die Datei enthält mehrere Zähler mit Einbau am {duplicateMeter.Key:dd.MM.yyyy}.");

        await using AppDbContext db = await dbFactory.CreateDbContextAsync();
        // Disposing the transaction without a commit rolls it back. If any delete, insert or save
        // below throws, the old data remains.
        await using IDbContextTransaction transaction = await db.Database.BeginTransactionAsync();

        // `ExecuteDeleteAsync` deletes directly in the database, bypassing the change tracker, and
        // runs inside the open transaction.
        await db.Readings.ExecuteDeleteAsync();
        await db.Meters.ExecuteDeleteAsync();
        await db.Tariffs.ExecuteDeleteAsync();
        await db.Investments.ExecuteDeleteAsync();

        // The entities are inserted with the Ids they carry in `data`.
        db.Readings.AddRange(data.Readings);
        db.Meters.AddRange(data.Meters);
        db.Tariffs.AddRange(data.Tariffs);
        db.Investments.AddRange(data.Investments);

        await db.SaveChangesAsync();
        await transaction.CommitAsync();
        return SaveResult.Ok;
    }

    /// <summary>
    /// Investments are loaded only for the workbook. The calculation uses readings, meters and
    /// tariffs alone.
    /// </summary>
    public async Task<byte[]> ExportExcelAsync()
    {
        await using AppDbContext db = await dbFactory.CreateDbContextAsync();
        List<Reading> readings = await db.Readings.AsNoTracking().ToListAsync();
        List<Meter> meters = await db.Meters.AsNoTracking().ToListAsync();
        List<Tariff> tariffs = await db.Tariffs.AsNoTracking().ToListAsync();
        List<Investment> investments = await db.Investments.AsNoTracking().ToListAsync();
        CalculationResult calculation = PvCalculator.Calculate(readings, meters, tariffs);
        return ExcelExporter.Create(readings, meters, tariffs, investments, calculation);
    }

    /// <summary>
    /// Beispielmappe als Vorlage. Kein Datenbankzugriff nötig – die Vorlage ist von
    /// den erfassten Daten unabhängig.
    /// </summary>
    public byte[] CreateTemplate() => ExcelTemplate.CreateSample(clock.GetLocalNow().Date);

    /// <summary>
    /// The CSV holds only per-period calculation results, so investments are not loaded here.
    /// </summary>
    public async Task<byte[]> ExportCsvAsync()
    {
        await using AppDbContext db = await dbFactory.CreateDbContextAsync();
        IEnumerable<Reading> readings = await db.Readings.AsNoTracking().ToListAsync();
        IEnumerable<Meter> meters = await db.Meters.AsNoTracking().ToListAsync();
        List<Tariff> tariffs = await db.Tariffs.AsNoTracking().ToListAsync();
        CalculationResult calculation = PvCalculator.Calculate(readings, meters, tariffs);
        return CsvExporter.Create(calculation);
    }
}
