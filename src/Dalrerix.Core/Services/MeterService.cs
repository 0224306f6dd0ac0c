/*
 * Keeps the history of electricity meters, where the meter with the latest installed date is the
 * current one and earlier meters carry their final readings. The first meter is created once; each
 * later meter comes from a change that closes the current meter with final readings and adds a
 * successor starting on the change date, and undoing removes that successor again. Every method
 * opens its own short-lived context from the factory, so calls share nothing but the database.
 * Rule violations come back as a SaveResult carrying German messages, not as exceptions.
 */
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using Dalrerix.Core.Data;
using Dalrerix.Core.Models;

namespace Dalrerix.Core.Services;

/// <summary>
/// Verwaltet die Zählerhistorie und den Zählerwechsel.
/// </summary>
public sealed class MeterService
{
    /// <summary>
    /// Fixed culture, so dates in error messages use German day.month.year order whatever the
    /// thread culture is.
    /// </summary>
    private static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");

    private readonly IDbContextFactory<AppDbContext> _dbFactory;
    /// <summary>
    /// Supplies local "today", used as the fallback installed date and as the upper limit for
    /// change dates.
    /// </summary>
    private readonly TimeProvider _clock;

    public MeterService(IDbContextFactory<AppDbContext> dbFactory, TimeProvider clock) { _dbFactory = dbFactory; _clock = clock; }

    /// <summary>Alle Zähler, aufsteigend nach Einbaudatum.</summary>
    public async Task<List<Meter>> GetAllAsync()
    {
        await using var db = await _dbFactory.CreateDbContextAsync();
        // Results are detached, so changes to the returned meters are not saved; UpdateAsync takes
        // such a meter and copies its fields onto a tracked one.
        return await db.Meters.AsNoTracking().OrderBy(m => m.InstalledDate).ToListAsync();
    }

    /// <summary>
    /// Legt den ersten Zähler an. Als Einbaudatum gilt das Datum der frühesten Ablesung,
    /// ohne Ablesungen das heutige Datum.
    /// </summary>
    public async Task<SaveResult> CreateFirstAsync(string name, string? meterNumber)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return SaveResult.Fail("Bitte eine Bezeichnung angeben.");
        }

        await using var db = await _dbFactory.CreateDbContextAsync();
        // Once any meter exists, further meters must be added through ChangeAsync.
        if (await db.Meters.AnyAsync())
        {
            return SaveResult.Fail("Es ist bereits ein Zähler angelegt. Für einen neuen Zähler bitte den Zählerwechsel verwenden.");
        }

        // The cast to DateTime? makes an empty reading table yield null instead of
        // DateTime.MinValue, so the fallback to today applies.
        DateTime? earliest = await db.Readings.OrderBy(r => r.Date).Select(r => (DateTime?)r.Date).FirstOrDefaultAsync();

        db.Meters.Add(new Meter
        {
            Name = name.Trim(),
            MeterNumber = Normalize(meterNumber),
            InstalledDate = earliest ?? _clock.GetLocalNow().Date,
        });
        await db.SaveChangesAsync();
        return SaveResult.Ok;
    }

    /// <summary>
    /// Erfasst einen Zählerwechsel: Der aktuelle Zähler erhält seine Schlussstände, der neue Zähler
    /// wird ab dem Wechseldatum mit seinen Anfangsständen angelegt.
    /// </summary>
    public async Task<SaveResult> ChangeAsync(MeterChange change)
    {
        // Only the day counts, so a change entered in the afternoon compares as midnight of that
        // day in every check below.
        DateTime changeDate = change.ChangeDate.Date;
        if (string.IsNullOrWhiteSpace(change.NewName))
        {
            return SaveResult.Fail("Bitte eine Bezeichnung für den neuen Zähler angeben.");
        }

        if (changeDate > _clock.GetLocalNow().Date)
        {
            return SaveResult.Fail("Das Wechseldatum darf nicht in der Zukunft liegen.");
        }

        await using var db = await _dbFactory.CreateDbContextAsync();
        // Tracked query, so setting the final values below is saved by the same SaveChangesAsync
        // that inserts the new meter.
        Meter? oldMeter = await db.Meters.OrderByDescending(m => m.InstalledDate).FirstOrDefaultAsync();
        if (oldMeter == null)
        {
            return SaveResult.Fail("Es ist noch kein Zähler angelegt.");
        }

        // An equal date is rejected too, so the successor always starts strictly after the current
        // meter and the ordering by installed date stays unambiguous.
        if (changeDate <= oldMeter.InstalledDate)
        {
            return SaveResult.Fail($"Das Wechseldatum muss nach dem Einbau des aktuellen Zählers ({Format(oldMeter.InstalledDate)}) liegen.");
        }

        List<Reading> readings = await db.Readings.AsNoTracking().OrderBy(r => r.Date).ToListAsync();
        // Readings on or after the change date would belong to the new meter, so they must be
        // entered only after the change exists.
        if (readings.Any(r => r.Date >= changeDate))
        {
            return SaveResult.Fail($"Es gibt bereits Ablesungen am oder nach dem {Format(changeDate)}. " +
                "Diese stammen vom neuen Zähler – bitte zuerst den Wechsel erfassen und die Ablesungen danach eintragen.");
        }

        // The current meter's last reading is the latest one dated on or after its install date.
        // If there is none and only one meter exists, any reading counts. For example, with one
        // meter installed in March and readings only in January and February, the February reading
        // is used. With several meters and no reading since the last install, no final value check
        // happens.
        Reading? last = readings.LastOrDefault(r => r.Date >= oldMeter.InstalledDate)
            ?? (await db.Meters.CountAsync() == 1 ? readings.LastOrDefault() : null);
        var errors = new List<string>();
        if (last != null)
        {
            // Meter values only increase, so a final value below the last reading is an error;
            // both directions are checked and their errors are collected together.
            if (change.OldFinalGridExport < last.GridExport)
            {
                errors.Add($"Der Schlussstand Einspeisung ist kleiner als die letzte Ablesung ({last.GridExport:N0} kWh).");
            }

            if (change.OldFinalGridImport < last.GridImport)
            {
                errors.Add($"Der Schlussstand Bezug ist kleiner als die letzte Ablesung ({last.GridImport:N0} kWh).");
            }
        }

        // New initial values are only checked for sign, not against the old meter's final values.
        if (change.NewInitialGridImport < 0 || change.NewInitialGridExport < 0)
        {
            errors.Add("Anfangsstände dürfen nicht negativ sein.");
        }

        if (errors.Count > 0)
        {
            return new SaveResult(errors);
        }

        oldMeter.FinalGridImport = change.OldFinalGridImport;
        oldMeter.FinalGridExport = change.OldFinalGridExport;
        db.Meters.Add(new Meter
        {
            Name = change.NewName.Trim(),
            MeterNumber = Normalize(change.NewMeterNumber),
            InstalledDate = changeDate,
            InitialGridImport = change.NewInitialGridImport,
            InitialGridExport = change.NewInitialGridExport,
        });
        await db.SaveChangesAsync();
        return SaveResult.Ok;
    }

    /// <summary>Aktualisiert einen Zähler (Stammdaten und Ständewerte), z. B. um einen erfassten Wechsel zu korrigieren.</summary>
    public async Task<SaveResult> UpdateAsync(Meter meter)
    {
        if (string.IsNullOrWhiteSpace(meter.Name))
        {
            return SaveResult.Fail("Bitte eine Bezeichnung angeben.");
        }

        await using var db = await _dbFactory.CreateDbContextAsync();
        // Tracked lookup by id; InstalledDate is not copied, so this method cannot move a meter in
        // the history.
        Meter? entity = await db.Meters.FirstOrDefaultAsync(m => m.Id == meter.Id);
        if (entity == null)
        {
            return SaveResult.Fail("Der Zähler existiert nicht mehr.");
        }

        entity.Name = meter.Name.Trim();
        entity.MeterNumber = Normalize(meter.MeterNumber);
        // Initial and final values are taken as given, without the checks that ChangeAsync makes.
        entity.InitialGridImport = meter.InitialGridImport;
        entity.InitialGridExport = meter.InitialGridExport;
        entity.FinalGridImport = meter.FinalGridImport;
        entity.FinalGridExport = meter.FinalGridExport;
        await db.SaveChangesAsync();
        return SaveResult.Ok;
    }

    /// <summary>Macht den zuletzt erfassten Zählerwechsel rückgängig (solange noch kein neuer Zähler Ablesungen hat).</summary>
    public async Task<SaveResult> UndoLatestChangeAsync()
    {
        await using var db = await _dbFactory.CreateDbContextAsync();
        // Tracked and sorted ascending, so [^1] is the current meter and [^2] its predecessor.
        List<Meter> meters = await db.Meters.OrderBy(m => m.InstalledDate).ToListAsync();
        if (meters.Count < 2)
        {
            return SaveResult.Fail("Es gibt keinen Zählerwechsel, der rückgängig gemacht werden kann.");
        }

        Meter latest = meters[^1];
        // Any reading on or after the latest install date belongs to the latest meter and blocks
        // the undo.
        if (await db.Readings.AnyAsync(r => r.Date >= latest.InstalledDate))
        {
            return SaveResult.Fail($"Es gibt Ablesungen ab dem {Format(latest.InstalledDate)} für den neuen Zähler. Bitte diese zuerst löschen.");
        }

        Meter previous = meters[^2];
        // Clearing the final values makes the previous meter the open, current meter again.
        previous.FinalGridImport = null;
        previous.FinalGridExport = null;
        db.Meters.Remove(latest);
        await db.SaveChangesAsync();
        return SaveResult.Ok;
    }

    /// <summary>
    /// Blank input is stored as null; for example "  " becomes null and " 123 " becomes "123".
    /// </summary>
    private static string? Normalize(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    private static string Format(DateTime date) => date.ToString("dd.MM.yyyy", German);
}
