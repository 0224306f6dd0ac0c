using Microsoft.EntityFrameworkCore;
using Dalrerix.Core.Calculation;
using Dalrerix.Core.Data;
using Dalrerix.Core.Models;

namespace Dalrerix.Core.Services;

/// <summary>
/// Speichern und Löschen von Ablesungen. Validiert vor dem Speichern.
/// </summary>
public sealed class ReadingService
{
    private readonly IDbContextFactory<AppDbContext> _dbFactory;
    private readonly TimeProvider _clock;

    public ReadingService(IDbContextFactory<AppDbContext> dbFactory, TimeProvider clock) { _dbFactory = dbFactory; _clock = clock; }

    /// <summary>Alle Ablesungen, aufsteigend nach Datum.</summary>
    public async Task<List<Reading>> GetAllAsync()
    {
        await using var db = await _dbFactory.CreateDbContextAsync();
        return await db.Readings.AsNoTracking().OrderBy(r => r.Date).ToListAsync();
    }

    /// <summary>Eine einzelne Ablesung per Id (ohne Tracking).</summary>
    public async Task<Reading?> GetAsync(Guid id)
    {
        await using var db = await _dbFactory.CreateDbContextAsync();
        return await db.Readings.AsNoTracking().FirstOrDefaultAsync(r => r.Id == id);
    }

    /// <summary>Neue Ablesung anlegen oder bestehende (anhand der Id) ersetzen.</summary>
    public async Task<SaveResult> SaveAsync(Reading reading)
    {
        // Time of day dropped before validation and storage, so every stored reading sits at
        // midnight.
        reading.Date = reading.Date.Date;
        await using var db = await _dbFactory.CreateDbContextAsync();
        // Loaded untracked so attaching the passed instance below does not clash with a tracked
        // entity of the same Id.
        List<Reading> readings = await db.Readings.AsNoTracking().ToListAsync();
        List<Meter> meters = await db.Meters.AsNoTracking().ToListAsync();
        List<string> errors = ReadingValidator.Validate(reading, readings, meters, _clock.GetLocalNow().DateTime);
        if (errors.Count > 0)
        {
            return new SaveResult(errors);
        }

        // Update attaches the whole object, so every field of the passed reading overwrites the
        // stored row.
        if (readings.Any(r => r.Id == reading.Id))
        {
            db.Readings.Update(reading);
        }
        else
        {
            db.Readings.Add(reading);
        }

        // Liegt die Ablesung vor dem Einbau des ersten Zählers, wird dessen Einbaudatum
        // auf das Datum der Ablesung vorverlegt.
        Meter? earliest = meters.MinBy(m => m.InstalledDate);
        if (earliest != null && reading.Date < earliest.InstalledDate)
        {
            earliest.InstalledDate = reading.Date;
            db.Meters.Update(earliest);
        }
        // The reading and the moved installation date are saved together.
        await db.SaveChangesAsync();
        return SaveResult.Ok;
    }

    /// <summary>Löscht eine Ablesung.</summary>
    public async Task DeleteAsync(Guid id)
    {
        await using var db = await _dbFactory.CreateDbContextAsync();
        // Runs directly in the database without loading. An unknown Id deletes nothing and raises
        // no error. The first meter's installation date is not moved back.
        await db.Readings.Where(r => r.Id == id).ExecuteDeleteAsync();
    }
}
