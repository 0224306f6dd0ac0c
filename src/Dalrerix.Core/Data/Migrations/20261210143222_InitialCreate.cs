/*
 * Creates the first database schema: four independent tables for investments, meters, readings and
 * tariffs, each keyed by a Guid, with no foreign keys between them. Every column is declared as
 * SQLite TEXT, including Guids, decimal amounts and dates. Up builds the tables first and then
 * three unique indexes, each on a table created just before. Down drops the four tables again, and
 * since no table references another, their order does not matter.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dalrerix.Core.Data.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Name is required and capped at 200 characters. Notes is the only column of this
            // table that may be null.
            migrationBuilder.CreateTable(
                name: "Investments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Amount = table.Column<decimal>(type: "TEXT", nullable: false),
                    Date = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Category = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Notes = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Investments", x => x.Id);
                });

            // The initial import and export values are required, while both final values are
            // nullable, so a meter can be stored without them.
            migrationBuilder.CreateTable(
                name: "Meters",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    MeterNumber = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    InstalledDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    InitialGridImport = table.Column<decimal>(type: "TEXT", nullable: false),
                    InitialGridExport = table.Column<decimal>(type: "TEXT", nullable: false),
                    FinalGridImport = table.Column<decimal>(type: "TEXT", nullable: true),
                    FinalGridExport = table.Column<decimal>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Meters", x => x.Id);
                });

            // GridImport may be null while GridExport and Production may not, so a reading can
            // hold export and production without an import value.
            migrationBuilder.CreateTable(
                name: "Readings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Date = table.Column<DateTime>(type: "TEXT", nullable: false),
                    GridImport = table.Column<decimal>(type: "TEXT", nullable: true),
                    GridExport = table.Column<decimal>(type: "TEXT", nullable: false),
                    Production = table.Column<decimal>(type: "TEXT", nullable: false),
                    Source = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Notes = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Readings", x => x.Id);
                });

            // Each row pairs an electricity price with a feed-in tariff, both required decimals,
            // and both apply from ValidFrom.
            migrationBuilder.CreateTable(
                name: "Tariffs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    ValidFrom = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ElectricityPrice = table.Column<decimal>(type: "TEXT", nullable: false),
                    FeedInTariff = table.Column<decimal>(type: "TEXT", nullable: false),
                    ProviderName = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Notes = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Tariffs", x => x.Id);
                });

            // A unique index allows only one row per exact stored value. The dates are stored as
            // TEXT that includes the time of day, so two meters installed on the same day at
            // different times are both accepted. A second insert with an identical value fails.
            migrationBuilder.CreateIndex(
                name: "IX_Meters_InstalledDate",
                table: "Meters",
                column: "InstalledDate",
                unique: true);

            // At most one reading can have a given Date value.
            migrationBuilder.CreateIndex(
                name: "IX_Readings_Date",
                table: "Readings",
                column: "Date",
                unique: true);

            // At most one tariff can start at a given ValidFrom value, which keeps the tariff
            // start points distinct.
            migrationBuilder.CreateIndex(
                name: "IX_Tariffs_ValidFrom",
                table: "Tariffs",
                column: "ValidFrom",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // SQLite removes a table's indexes together with the table, so Down needs no DropIndex
            // calls.
            migrationBuilder.DropTable(
                name: "Investments");

            migrationBuilder.DropTable(
                name: "Meters");

            migrationBuilder.DropTable(
                name: "Readings");

            migrationBuilder.DropTable(
                name: "Tariffs");
        }
    }
}
