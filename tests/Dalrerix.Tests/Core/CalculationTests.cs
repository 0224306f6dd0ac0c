/*
 * Feeds hand-built readings, meters and tariffs straight into PvCalculator.Calculate and, in the
 * last two tests, hands the result on to DashboardCalculator.Build, with no database involved.
 * Each expected number is fixed by hand, so the comments below trace how it follows from the
 * inputs. The helpers R and T default to the year 2024 and to zero export and feed-in, so most
 * calls give only the date and the values that matter.
 */
using Dalrerix.Core.Calculation;
using Dalrerix.Core.Models;

namespace Dalrerix.Tests.Core;

/// <summary>Rechenregeln: Tarifwechsel im Zeitraum, Zählerwechsel, Amortisation, Monate und Rekorde.</summary>
public class CalculationTests
{
    private static Reading R(int month, int day, decimal production, decimal export = 0, decimal? import = null, int year = 2024) =>
        new() { Date = new(year, month, day), Production = production, GridExport = export, GridImport = import };

    private static Tariff T(int month, int day, decimal price, decimal feedIn = 0, int year = 2024) =>
        new() { ValidFrom = new(year, month, day), ElectricityPrice = price, FeedInTariff = feedIn };

    [Fact]
    public void Tariff_change_inside_a_period_is_weighted_by_day()
    {
        // 02.–05.01. zu 0,30 €, 06.–11.01. zu 0,40 €: 10 Tage, im Mittel 0,36 €.
        var result = PvCalculator.Calculate([R(1, 1, 0), R(1, 11, 100, 20)], [], [T(1, 6, 0.40m, 0.10m), T(1, 1, 0.30m, 0.05m)]);
        var period = result.Periods[1];
        // The feed-in tariff averages (4 × 0.05 + 6 × 0.10) / 10 = 0.08. Self-consumption is 100 −
        // 20 = 80 kWh, giving savings of 80 × 0.36 = 28.8 € and revenue of 20 × 0.08 = 1.6 €. The
        // tariffs are passed newest first and still apply by date.
        Assert.Equal((0.36m, 0.08m, 28.8m, 1.6m), (period.ElectricityPrice, period.FeedInTariff, period.Savings, period.FeedInRevenue));
        Assert.Empty(result.Warnings);
    }

    [Fact]
    public void Calculation_warns_about_missing_tariffs_and_falling_counters()
    {
        // Without any tariff the calculation still runs and warns. Export dropping from 50 to 40
        // adds a second warning, dated at the reading where it drops.
        var untariffed = PvCalculator.Calculate([R(1, 1, 0, 50), R(2, 1, 100, 40)], [], []);
        Assert.Equal(["Es ist kein Tarif hinterlegt – Ersparnis und Vergütung werden mit 0 € gerechnet.",
            "01.02.2024: Einspeisung ist kleiner als vorher – fehlt ein Zählerwechsel?"], untariffed.Warnings);
        // A first tariff starting after the first reading is used for the earlier days too, with
        // exactly one warning.
        var late = PvCalculator.Calculate([R(1, 1, 0), R(2, 1, 100)], [], [T(1, 15, 0.3m)]);
        Assert.Equal("Der erste Tarif gilt erst ab 15.01.2024; für frühere Tage wird er trotzdem verwendet.", Assert.Single(late.Warnings));
        // Empty input returns the shared Empty instance itself.
        Assert.Same(CalculationResult.Empty, PvCalculator.Calculate([], [], []));
    }

    [Fact]
    public void Meter_change_without_final_values_continues_from_the_last_reading()
    {
        Meter[] meters =
        [
            new() { Name = "Neu", InstalledDate = new(2024, 2, 10), InitialGridImport = 10, InitialGridExport = 5 },
            new() { Name = "Alt", InstalledDate = new(2024, 1, 1), InitialGridImport = 900 },
        ];
        // The old meter has no final values, so it is taken to end at the last reading (import
        // 1100, export 300). March then counts only the new meter from its initial values: export
        // 35 − 5 = 30, import 60 − 10 = 50, self-consumption (600 − 500) − 30 = 70. The meters are
        // listed newest first.
        var result = PvCalculator.Calculate([R(1, 1, 0, 0, 1000), R(2, 1, 500, 300, 1100), R(3, 1, 600, 35, 60)], meters, [T(1, 1, 0.3m)]);
        var period = result.Periods[2];
        Assert.Equal((true, "Neu", 30m, 50m, 70m), (period.IsMeterChange, period.MeterName, period.GridExport, period.GridImport!.Value, period.SelfConsumption));
        // The totals start from the old meter's initial import of 900, not from the first reading:
        // import (1100 − 900) + 50 = 250, export 300 + 30 = 330.
        Assert.Equal((330m, 250m), (period.GridExportTotal, period.GridImportTotal!.Value));
        Assert.Empty(result.Warnings);
    }

    [Theory]
    [InlineData(365, 300, true, 0, null)]
    [InlineData(365, 1000, false, 635, "Ø der letzten 12 Monate")]
    [InlineData(100, 1000, false, 900, "Ø seit Inbetriebnahme")]
    [InlineData(365, 0, false, null, null)]
    public void Amortisation_is_reached_or_forecast(int days, int investment, bool amortized, int? daysAfterLast, string? basis)
    {
        // 1 kWh je Tag zu 1 €/kWh selbst verbraucht: 1 € Nutzen je Tag.
        var last = new DateTime(2023, 1, 1).AddDays(days);
        var calculation = PvCalculator.Calculate(
            [R(1, 1, 0, year: 2023), new Reading { Date = last, Production = days }], [], [T(1, 1, 1m, year: 2023)]);
        // The benefit equals the number of days in €. 365 days against 300 € is amortized, with
        // the date expected at the last reading. Against 1000 €, the remaining 635 € at 1 €/day
        // land 635 days later on the 12-month average. With only 100 days, 900 € remain and the
        // forecast uses the average since commissioning. An investment of 0 gives no date, no
        // basis and no amortization.
        var dashboard = DashboardCalculator.Build(calculation, [new Investment { Amount = investment }]);
        Assert.Equal((amortized, basis), (dashboard.IsAmortized, dashboard.ForecastBasis));
        Assert.Equal(daysAfterLast is { } d ? last.AddDays(d) : null, dashboard.AmortizationDate);
    }

    [Fact]
    public void Periods_are_split_over_months_for_the_records()
    {
        // 10 kWh/Tag vom 16.01. bis 14.02. (hohe Autarkie), dann 12 kWh/Tag bis 31.03.; der Januar ist zu kurz für Quoten-Rekorde.
        var calculation = PvCalculator.Calculate(
            [R(1, 15, 0, 0, 0), R(2, 14, 300, 100, 10), R(3, 31, 852, 240, 160)], [], [T(1, 1, 0.3m)]);
        var dashboard = DashboardCalculator.Build(calculation, []);
        // The span 15.01.–14.02. has 30 days at 10 kWh: 16 January days (160) and 14 February days
        // (140). The span 15.02.–31.03. has 46 days in the leap year for 552 kWh, so 12/day: 15
        // February days (180, February totals 320) and 31 March days (372). Rounding to 6 places
        // absorbs division remainders.
        Assert.Equal([(1, 160m, false), (2, 320m, true), (3, 372m, true)],
            dashboard.Months.Select(m => (m.Month, decimal.Round(m.Totals.Production, 6), m.Totals.IsComplete)));
        Assert.Equal(852m, dashboard.Months.Sum(m => m.Totals.Production));

        var records = dashboard.Records!;
        Assert.Equal(3, records.BestProductionMonth!.Month);
        // The best per-day value is expected at 31.03., the end of the 12 kWh/day span.
        Assert.Equal(new DateTime(2024, 3, 31), records.BestProductionPerDay!.Date);
        Assert.Equal(2, records.BestAutarkyMonth!.Month);
        // With data from 2024 only, no best year is expected, and neither March nor the year to
        // date has a previous-year comparison.
        Assert.Null(records.BestYear);
        Assert.Equal((3, (MonthSummary?)null), (dashboard.LastMonth!.Current.Month, dashboard.LastMonth.PreviousYear));
        Assert.Equal((3, (PeriodTotals?)null), (dashboard.YearToDate!.UntilMonth, dashboard.YearToDate.PreviousYear));

        // Building from the empty result gives HasData false and no records.
        var empty = DashboardCalculator.Build(CalculationResult.Empty, []);
        Assert.False(empty.HasData);
        Assert.Null(empty.Records);
    }
}
