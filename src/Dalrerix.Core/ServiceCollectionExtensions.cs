using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Dalrerix.Core.Data;
using Dalrerix.Core.ImportExport;
using Dalrerix.Core.Services;

namespace Dalrerix.Core;

/// <summary>Registriert Datenbank und Dienste von Dalrerix.Core.</summary>
public static class ServiceCollectionExtensions
{
    /// <summary>SQLite-Datenbank unter <paramref name="databasePath"/>, Uhr und alle Dienste der Oberfläche.</summary>
    public static IServiceCollection AddDalrerixCore(this IServiceCollection services, string databasePath)
    {
        // A factory instead of a scoped context, because every service is a singleton and creates
        // and disposes its own short-lived context per call.
        services.AddDbContextFactory<AppDbContext>(options => options.UseSqlite(ConnectionString(databasePath)));
        // Services read the current date through TimeProvider, so another provider can be
        // registered in its place.
        services.AddSingleton(TimeProvider.System);
        services.AddSingleton<CalculationService>();
        services.AddSingleton<ReadingService>();
        services.AddSingleton<MeterService>();
        services.AddSingleton<TariffService>();
        services.AddSingleton<InvestmentService>();
        services.AddSingleton<SetupService>();
        services.AddSingleton<DataTransferService>();
        return services;
    }

    /// <summary>Legt die Datenbank an bzw. bringt sie auf den neuesten Stand.</summary>
    public static void MigrateDatabase(string databasePath)
    {
        // Pooling off so no pooled connection keeps the database file open after this method
        // returns.
        using var db = new AppDbContext(new DbContextOptionsBuilder<AppDbContext>()
            .UseSqlite(new SqliteConnectionStringBuilder { DataSource = databasePath, Pooling = false }.ToString()).Options);
        db.Database.Migrate();
    }

    /// <summary>Legt die mit <see cref="AddDalrerixCore"/> registrierte Datenbank an bzw. migriert sie.</summary>
    public static void InitializeDalrerixDatabase(this IServiceProvider services)
    {
        // Uses the registered factory, so it migrates exactly the database the services use, with
        // pooling left on.
        using var db = services.GetRequiredService<IDbContextFactory<AppDbContext>>().CreateDbContext();
        db.Database.Migrate();
    }

    private static string ConnectionString(string databasePath) =>
        new SqliteConnectionStringBuilder { DataSource = databasePath }.ToString();
}
