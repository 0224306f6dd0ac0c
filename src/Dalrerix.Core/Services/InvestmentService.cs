using Microsoft.EntityFrameworkCore;
using Dalrerix.Core.Data;
using Dalrerix.Core.Models;

namespace Dalrerix.Core.Services;

/// <summary>
/// Fasst den Datenbankzugriff für Investitionen zusammen.
/// </summary>
public sealed class InvestmentService(IDbContextFactory<AppDbContext> dbFactory)
{
    /// <summary>
    /// Alle Investitionen nach Datum, ansonsten nach Bezeichnung sortiert.
    /// </summary>
    public async Task<List<Investment>> GetAllAsync()
    {
        await using var db = await dbFactory.CreateDbContextAsync();
        return await db.Investments.AsNoTracking()
            .OrderBy(i => i.Date)
            .ThenBy(i => i.Name)
            .ToListAsync();
    }

    /// <summary>
    /// Speichert eine Investition. Eine neue wird angelegt, eine bestehende
    /// aktualisiert.
    /// </summary>
    public async Task<SaveResult> SaveAsync(Investment investment)
    {
        if (string.IsNullOrWhiteSpace(investment.Name))
            return SaveResult.Fail("Bitte eine Bezeichnung angeben.");

        // This changes the caller's object in place: whitespace is trimmed and the time of day is
        // dropped, keeping the date-then-name order consistent.
        investment.Name = investment.Name.Trim();
        investment.Date = investment.Date.Date;

        await using var db = await dbFactory.CreateDbContextAsync();
        // An Id not yet stored means insert; otherwise the passed object overwrites the stored
        // row.
        if (await db.Investments.AnyAsync(i => i.Id == investment.Id))
            db.Investments.Update(investment);
        else
            db.Investments.Add(investment);

        await db.SaveChangesAsync();
        return SaveResult.Ok;
    }

    /// <summary>
    /// Entfernt die angegebene Investition unmittelbar aus der Datenbank.
    /// Existiert sie nicht, geschieht nichts.
    /// </summary>
    public async Task DeleteAsync(Guid id)
    {
        await using var db = await dbFactory.CreateDbContextAsync();
        // This runs as one direct DELETE without SaveChangesAsync, and zero matching rows is not
        // an error.
        await db.Investments.Where(i => i.Id == id).ExecuteDeleteAsync();
    }
}
