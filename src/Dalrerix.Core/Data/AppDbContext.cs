/*
 * Maps the four domain entity sets to a database through EF Core. Enum properties are stored as
 * text, and text columns get declared lengths. Unique indexes on the date columns allow only one
 * reading per date, one meter per installation date and one tariff per start date. A separate
 * factory builds a SQLite context on a fixed file, so the EF Core design tools can create the
 * context without the running app.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Dalrerix.Core.Models;

namespace Dalrerix.Core.Data;

/// <summary>Abbild des gesamten Domänenmodells – wird per Code First angelegt.</summary>
public class AppDbContext : DbContext
{
    public AppDbContext(DbContextOptions<AppDbContext> options) : base(options) { }

    public DbSet<Reading> Readings => Set<Reading>();
    public DbSet<Meter> Meters => Set<Meter>();
    public DbSet<Tariff> Tariffs => Set<Tariff>();
    public DbSet<Investment> Investments => Set<Investment>();

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        // Every property of these enum types, on any entity, is stored as its member name in a
        // text column declared with length 20, not as its integer value.
        configurationBuilder.Properties<ReadingSource>().HaveConversion<string>().HaveMaxLength(20);
        configurationBuilder.Properties<InvestmentCategory>().HaveConversion<string>().HaveMaxLength(20);
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Reading>(entity =>
        {
            // Saving a second reading with an existing Date breaks this unique index, so each date
            // has at most one meter state.
            entity.HasIndex(r => r.Date).IsUnique();
            entity.Property(r => r.Notes).HasMaxLength(1000);
        });
        modelBuilder.Entity<Meter>(entity =>
        {
            // Meters are also unique by installation date, so two meters installed on the same day
            // cannot both be stored.
            entity.HasIndex(m => m.InstalledDate).IsUnique();
            entity.Property(m => m.Name).HasMaxLength(100).IsRequired();
            entity.Property(m => m.MeterNumber).HasMaxLength(50);
        });
        modelBuilder.Entity<Tariff>(entity =>
        {
            // At most one tariff can start on a given ValidFrom.
            entity.HasIndex(t => t.ValidFrom).IsUnique();
            entity.Property(t => t.ProviderName).HasMaxLength(100);
            entity.Property(t => t.Notes).HasMaxLength(1000);
        });
        modelBuilder.Entity<Investment>(entity =>
        {
            entity.Property(i => i.Name).HasMaxLength(200).IsRequired();
            entity.Property(i => i.Notes).HasMaxLength(1000);
        });
    }
}

/// <summary>Design-time-Factory für Add-Migration ohne gestartete App.</summary>
public sealed class DesignTimeDbContextFactory : IDesignTimeDbContextFactory<AppDbContext>
{
    /// <summary>
    /// The design tools always target this fixed SQLite file, resolved against the working
    /// directory, whatever database the app itself uses.
    /// </summary>
    public AppDbContext CreateDbContext(string[] args) =>
        new(new DbContextOptionsBuilder<AppDbContext>().UseSqlite("Data Source=design-time.db").Options);
}
