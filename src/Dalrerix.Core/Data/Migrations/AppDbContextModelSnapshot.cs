/*
 * Describes the current Entity Framework Core model for the Investment, Meter, Reading and Tariff
 * entities, which the migrations tooling compares against to generate the next migration. Every
 * key is a Guid generated when an entity is added. Every column, including decimals, dates and
 * Guids, uses the TEXT column type. Meters, readings and tariffs each carry a unique index on
 * their date column, so at most one row exists per date value.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Dalrerix.Core.Data;

#nullable disable

namespace Dalrerix.Core.Data.Migrations
{
    [DbContext(typeof(AppDbContext))]
    partial class AppDbContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Records the tooling version that generated this snapshot; it is not a runtime
            // setting.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.14");

            modelBuilder.Entity("Dalrerix.Core.Models.Investment", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // DashboardCalculator.Build sums this over all investments into the total
                    // investment that amortization and ROI compare against.
                    b.Property<decimal>("Amount")
                        .HasColumnType("TEXT");

                    // Required and capped at 20 characters, unlike Notes below, which has no
                    // IsRequired and so stays nullable.
                    b.Property<string>("Category")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Date")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("Investments");
                });

            modelBuilder.Entity("Dalrerix.Core.Models.Meter", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // Both final readings are nullable; while they are null, MeterTimeline.Build
                    // falls back to the last reading on that meter and then to the initial value.
                    b.Property<decimal?>("FinalGridExport")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("FinalGridImport")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("InitialGridExport")
                        .HasColumnType("TEXT");

                    // Initial readings are subtracted from every reading on the meter, so the
                    // chained scale starts each meter at the previous meters' combined increase.
                    b.Property<decimal>("InitialGridImport")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("InstalledDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("MeterNumber")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // Keeps install dates distinct, which MeterFor relies on when it picks the
                    // last meter installed on or before a day.
                    b.HasIndex("InstalledDate")
                        .IsUnique();

                    b.ToTable("Meters");
                });

            modelBuilder.Entity("Dalrerix.Core.Models.Reading", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Date")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("GridExport")
                        .HasColumnType("TEXT");

                    // Nullable because a reading may lack grid import;
                    // MeterTimeline.EffectiveGridImport then returns null, and such readings are
                    // passed over when choosing a meter's last import value.
                    b.Property<decimal?>("GridImport")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("Production")
                        .HasColumnType("TEXT");

                    b.Property<string>("Source")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // Allows at most one reading per stored Date value.
                    b.HasIndex("Date")
                        .IsUnique();

                    b.ToTable("Readings");
                });

            modelBuilder.Entity("Dalrerix.Core.Models.Tariff", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<decimal>("ElectricityPrice")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("FeedInTariff")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<string>("ProviderName")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ValidFrom")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // Allows at most one tariff to start at a given ValidFrom value.
                    b.HasIndex("ValidFrom")
                        .IsUnique();

                    b.ToTable("Tariffs");
                });
#pragma warning restore 612, 618
        }
    }
}
