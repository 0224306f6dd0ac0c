/*
 * Builds the core services as the app registers them, on a new SQLite file in its own temporary
 * folder, with the clock fixed at noon UTC on 15.06.2024 so date checks give the same result on
 * every run. Dispose deletes the folder again.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Dalrerix.Core;

namespace Dalrerix.Tests.Core;

/// <summary>Core, wie die App es zusammensetzt: AddDalrerixCore auf einer temporären SQLite-Datei, feste Uhr.</summary>
public sealed class CoreApp : IDisposable
{
    public static readonly DateTime Today = new(2024, 6, 15);

    public string Directory { get; } = Path.Combine(Path.GetTempPath(), "dalrerix-core-" + Guid.NewGuid().ToString("N"));
    public string DatabasePath => Path.Combine(Directory, "dalrerix.db");
    public ServiceProvider Services { get; }

    public CoreApp(bool initialize = true)
    {
        System.IO.Directory.CreateDirectory(Directory);
        // The clock is registered after AddDalrerixCore, and a single-service lookup takes the
        // last registration.
        Services = new ServiceCollection().AddDalrerixCore(DatabasePath)
            .AddSingleton<TimeProvider>(new FixedClock(Today)).BuildServiceProvider();
        if (initialize) Services.InitializeDalrerixDatabase();
    }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public void Dispose()
    {
        Services.Dispose();
        // Pooled connections keep the SQLite file open; clearing the pools lets the folder be
        // deleted.
        SqliteConnection.ClearAllPools();
        System.IO.Directory.Delete(Directory, recursive: true);
    }

    public sealed class FixedClock(DateTime today) : TimeProvider
    {
        public override DateTimeOffset GetUtcNow() => new(today.AddHours(12), TimeSpan.Zero);
        public override TimeZoneInfo LocalTimeZone => TimeZoneInfo.Utc;
    }
}
