/*
 * Keeps the tariff history, with each call on its own context. `SaveAsync` strips the time from
 * `ValidFrom`, checks the price range, rejects a second tariff on the same date, and then inserts
 * or updates depending on whether the Id is already stored.
 */
using Microsoft.EntityFrameworkCore;
using Dalrerix.Core.Data;
using Dalrerix.Core.Models;

namespace Dalrerix.Core.Services;

/// <summary>Pflegt die Tarifhistorie; neue Tarife werden zu einem Stichtag wirksam.</summary>
public sealed class TariffService(IDbContextFactory<AppDbContext> dbFactory)
{
    public async Task<List<Tariff>> GetAllAsync()
    {
        await using AppDbContext db = await dbFactory.CreateDbContextAsync();
        // Sorted by start date, oldest first.
        return await db.Tariffs.AsNoTracking().OrderBy(t => t.ValidFrom).ToListAsync();
    }

    public async Task<SaveResult> SaveAsync(Tariff tariff)
    {
        // This changes the caller's object. Only whole days are compared in the uniqueness check.
        tariff.ValidFrom = tariff.ValidFrom.Date;

        if (tariff.ElectricityPrice < 0 || tariff.FeedInTariff < 0)
            return SaveResult.Fail("Preise dürfen nicht negativ sein.");

        // Zero is allowed. The upper limit rejects amounts typed in cents, e.g. 32.9 fails while
        // 0.329 passes.
        if (tariff.ElectricityPrice > 5m || tariff.FeedInTariff > 5m)
        {
            return SaveResult.Fail(
                "Bitte Preise in EUR/kWh eingeben (z. B. 0,329), nicht in Cent.");
        }

        await using AppDbContext db = await dbFactory.CreateDbContextAsync();

        // The tariff's own Id is excluded, so saving an existing tariff again with the same date
        // is not a conflict.
        bool exists = await db.Tariffs.AnyAsync(t =>
            t.ValidFrom == tariff.ValidFrom && t.Id != tariff.Id);
        if (exists)
        {
            return SaveResult.Fail(
                $"Für den {tariff.ValidFrom:dd.MM.yyyy} ist bereits ein Tarif hinterlegt.");
        }

        // `Update` marks the whole entity as modified, so every property is written back.
        bool isNew = !await db.Tariffs.AnyAsync(t => t.Id == tariff.Id);
        if (isNew)
            db.Tariffs.Add(tariff);
        else
            db.Tariffs.Update(tariff);

        await db.SaveChangesAsync();
        return SaveResult.Ok;
    }

    public async Task DeleteAsync(Guid id)
    {
        await using AppDbContext db = await dbFactory.CreateDbContextAsync();
        // An unknown Id deletes nothing and raises no error.
        await db.Tariffs.Where(t => t.Id == id).ExecuteDeleteAsync();
    }
}
