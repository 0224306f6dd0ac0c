using Microsoft.EntityFrameworkCore;
using Dalrerix.Core.Calculation;
using Dalrerix.Core.Data;

namespace Dalrerix.Core.Services;

/// <summary>
/// Liest die Rohdaten aus der Datenbank und bildet daraus – immer frisch –
/// die fachlichen Berechnungsergebnisse.
/// </summary>
public sealed class CalculationService(IDbContextFactory<AppDbContext> dbFactory)
{
    /// <summary>Liest alle Ablesungen und berechnet die PV-Differenzen.</summary>
    public async Task<CalculationResult> CalculateAsync()
    {
        // Each call opens its own short-lived context, which is disposed once the result is
        // returned.
        await using var db = await dbFactory.CreateDbContextAsync();
        return await CalculateAsync(db);
    }

    /// <summary>
    /// Alle für das Dashboard nötigen Sichten, gebildet aus der
    /// PV-Berechnung und den Investitionen.
    /// </summary>
    public async Task<DashboardData> GetDashboardAsync()
    {
        await using var db = await dbFactory.CreateDbContextAsync();
        // Calculation and investment query share one context, so both reads finish before it is
        // disposed.
        var calculation = await CalculateAsync(db);
        var investments = await db.Investments.AsNoTracking().ToListAsync();
        return DashboardCalculator.Build(calculation, investments);
    }

    /// <summary>Liest Ablesungen, Zähler und Tarife und berechnet daraus das Ergebnis.</summary>
    private static async Task<CalculationResult> CalculateAsync(AppDbContext db)
    {
        // Whole tables are read untracked on every call with no filter or cache, so results always
        // reflect current data.
        var readings = await db.Readings.AsNoTracking().ToListAsync();
        var meters = await db.Meters.AsNoTracking().ToListAsync();
        var tariffs = await db.Tariffs.AsNoTracking().ToListAsync();

        return PvCalculator.Calculate(readings, meters, tariffs);
    }
}
