/*
 * Builds a synthetic data set by simulating every day from installation up to the last completed
 * month. It stores one cumulative reading per month end, plus one tariff per calendar year, one
 * meter and three investments. Random factors are seeded from the year and month, so the same
 * today always yields the same data. WriteAsync migrates the database file and then inserts the
 * whole set.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Dalrerix.Core.Data;
using Dalrerix.Core.Models;
using Dalrerix.Core.Services;

namespace Dalrerix.Core.Demo;

/// <summary>Demo-Datensatz: 42 Monate mit glaubhaften Jahressummen, Preissprüngen und Wetter.</summary>
public static class DemoData
{
    // Monatsverteilung (12 Werte) für Erzeugung, Verbrauch und Eigenverbrauchsanteil.
    private static readonly double[] Production = [230, 400, 720, 1020, 1200, 1250, 1260, 1100, 820, 540, 270, 170];
    private static readonly double[] Consumption = [900, 800, 700, 560, 480, 450, 450, 460, 520, 640, 780, 920];
    /// <summary>
    /// This fraction of daily consumption is covered by own production, before the weather
    /// adjustment and cap below.
    /// </summary>
    private static readonly double[] Autarky = [0.20, 0.32, 0.52, 0.72, 0.84, 0.88, 0.88, 0.84, 0.70, 0.45, 0.25, 0.15];
    /// <summary>
    /// Index 0 prices the installation year. Later years step through the list and reuse the last
    /// entry once they run past its end.
    /// </summary>
    private static readonly (decimal Price, string Provider)[] Prices =
    [
        (0.409m, "Stadtwerke"),
        (0.369m, "Stadtwerke"),
        (0.339m, "Ökostrom Nord"),
        (0.329m, "Ökostrom Nord"),
        (0.319m, "Ökostrom Nord"),
    ];

    public static DemoDataSet Create(DateTime today)
    {
        // For example, today 15 Mar 2025 gives current 28 Feb 2025, start 28 Aug 2021 and
        // installation 20 Aug 2021.
        var current = new DateTime(today.Year, today.Month, 1).AddDays(-1); // letzter abgeschlossener Monat
        var start = current.AddMonths(-42);
        var installation = new DateTime(start.Year, start.Month, 20);
        var readings = new List<Reading>();

        readings.Add(new Reading { Date = installation, GridImport = 0m, GridExport = 0m, Production = 0m, Notes = SetupService.StartReadingNote });
        // These totals are never reset, so every reading holds cumulative counters rather than
        // monthly amounts.
        double production = 0, grid = 0, feed = 0;
        foreach (var date in EachDay(installation.AddDays(1), current))
        {
            var month = date.Month - 1;
            int days = DateTime.DaysInMonth(date.Year, date.Month);
            double weather = Weather(date.Year, date.Month);
            // For June (1250 over 30 days) with both factors at 1.0, this is about 41.67 kWh.
            double dayProduction = Production[month] / days * YearFactor(date.Year) * weather;
            double dayConsumption = Consumption[month] / days;
            // The weather shifts the share: 1.1 gives 1.0 and 0.9 gives 0.9. The cap keeps at
            // least 5% of production for feed-in. June example: 15 × 0.88 × 0.95 = 12.54, well
            // below 39.58.
            double used = Math.Min(dayConsumption * Autarky[month] * (0.95 + (weather - 1) * 0.5),
                                   dayProduction * 0.95);
            production += dayProduction;
            feed += dayProduction - used;
            grid += dayConsumption - used;
            // Only the last day of each month emits a reading, including the partial installation
            // month.
            if (date.Day == days)
                readings.Add(new Reading
                {
                    Date = date,
                    GridImport = Math.Round((decimal)grid, 1),
                    GridExport = Math.Round((decimal)feed, 1),
                    Production = Math.Round((decimal)production, 1),
                });
        }

        var tariffs = new List<Tariff> { Tariff(installation, 0) };
        for (int y = installation.Year + 1, i = 1; y <= current.Year; y++, i++)
            tariffs.Add(Tariff(new DateTime(y, 1, 1), Math.Min(i, Prices.Length - 1)));

        // The meter shares the installation date, matching the unique InstalledDate index.
        var meters = new List<Meter> { new() { Name = "Zweirichtungszähler", MeterNumber = "1EBZ0100512345", InstalledDate = installation } };
        // The subsidy is negative, so summing the amounts gives the net cost of 18100.
        var investments = new List<Investment>
        {
            new() { Name = "PV-Anlage 9,9 kWp", Amount = 13900m, Date = installation, Category = InvestmentCategory.PvSystem },
            new() { Name = "Batteriespeicher 10 kWh", Amount = 5200m, Date = installation, Category = InvestmentCategory.Battery },
            new() { Name = "Förderung der Stadt", Amount = -1000m, Date = installation, Category = InvestmentCategory.Subsidy },
        };
        return new DemoDataSet(readings, meters, tariffs, investments);
    }

    public static async Task WriteAsync(string databasePath, DateTime today)
    {
        ServiceCollectionExtensions.MigrateDatabase(databasePath);
        var data = Create(today);
        // With pooling disabled, no pooled connection keeps the file open after the context is
        // disposed.
        var builder = new SqliteConnectionStringBuilder { DataSource = databasePath, Pooling = false };
        await using var db = new AppDbContext(new DbContextOptionsBuilder<AppDbContext>()
            .UseSqlite(builder.ToString()).Options);
        db.Meters.AddRange(data.Meters);
        db.Tariffs.AddRange(data.Tariffs);
        db.Investments.AddRange(data.Investments);
        db.Readings.AddRange(data.Readings);
        // All four sets are written in one save, so a unique index conflict fails the whole
        // insert.
        await db.SaveChangesAsync();
    }

    private static Tariff Tariff(DateTime validFrom, int index) => new()
    {
        ValidFrom = validFrom,
        ElectricityPrice = Prices[index].Price,
        FeedInTariff = 0.082m,
        ProviderName = Prices[index].Provider,
    };

    /// <summary>
    /// Seeding with the year fixes each year's factor within 0.94 to 1.08.
    /// </summary>
    private static double YearFactor(int year) => 0.94 + new Random(year).NextDouble() * 0.14;
    /// <summary>
    /// The seed year × 100 + month differs for every month, giving a stable value between 0.9 and
    /// 1.1.
    /// </summary>
    private static double Weather(int year, int month) => 0.9 + new Random(year * 100 + month).NextDouble() * 0.2;
    private static IEnumerable<DateTime> EachDay(DateTime from, DateTime toInclusive)
    {
        // Both ends are included, and the sequence is empty when from is later than toInclusive.
        for (var d = from; d <= toInclusive; d = d.AddDays(1))
            yield return d;
    }
}
