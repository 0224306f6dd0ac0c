using System.Globalization;
using Dalrerix.Core.Calculation;
using Dalrerix.Core.Models;

namespace Dalrerix.Core.Calculation
{
    /// <summary>
    /// Calculates the savings of a PV plant from its meter readings and the applicable tariffs.
    /// Tariffs are considered as being valid from their validity start up to the next tariff.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Every reading after the first describes the period since its predecessor. Counters that
    /// are smaller than at the previous reading are reported as warnings.
    /// </para>
    /// </remarks>
    public static class PvCalculator
    {
        /// <summary>
        /// Calculates all periods between two consecutive readings plus the period of the first reading.
        /// </summary>
        /// <param name="readings">All readings, in any order.</param>
        /// <param name="meters">
        /// All meter changes, in any order. May be empty or incomplete – missing changes show up
        /// as warnings about decreasing counters.
        /// </param>
        /// <param name="tariffs">All tariffs, in any order. May be empty – savings and revenue are then 0 €.</param>
        public static CalculationResult Calculate(
            IEnumerable<Reading> readings,
            IEnumerable<Meter> meters,
            IEnumerable<Tariff> tariffs)
        {
            // Deltas are taken between neighbours in date order. Readings at different times on
            // the same day give zero-day periods.
            var sortedReadings = readings.OrderBy(r => r.Date).ToList();
            if (sortedReadings.Count == 0)
            {
                return CalculationResult.Empty;
            }

            // TariffAt and WeightedRates require ascending ValidFrom.
            var sortedTariffs = tariffs.OrderBy(t => t.ValidFrom).ToList();
            var meterTimeline = MeterTimeline.Build(meters, sortedReadings);
            var warnings = new List<string>();

            if (sortedTariffs.Count == 0)
            {
                warnings.Add("Es ist kein Tarif hinterlegt – Ersparnis und Vergütung werden mit 0 € gerechnet.");
            }
            else if (sortedTariffs[0].ValidFrom.Date > sortedReadings[0].Date.Date)
            {
                // TariffAt falls back to the first tariff for earlier days, so those days are
                // still priced.
                warnings.Add($"Der erste Tarif gilt erst ab {Format(sortedTariffs[0].ValidFrom)}; für frühere Tage wird er trotzdem verwendet.");
            }

            var results = new List<PeriodResult>(sortedReadings.Count);
            decimal savingsTotal = 0m;
            decimal feedInRevenueTotal = 0m;

            PeriodResult? previousResult = null;
            Meter? previousMeter = null;
            foreach (var reading in sortedReadings)
            {
                var meter = meterTimeline.MeterFor(reading.Date);
                var gridImportTotal = meterTimeline.EffectiveGridImport(reading);
                var gridExportTotal = meterTimeline.EffectiveGridExport(reading);

                int? days;
                decimal production;
                decimal gridExport;
                decimal? effectiveGridImport;
                (decimal ElectricityPrice, decimal FeedInTariff) rates;

                // The first row values the full counter totals at the tariff of its date, and
                // these amounts are added to the running totals. Its Days stays null, so the
                // monthly split skips it.
                if (previousResult is null)
                {
                    // the first reading has no predecessor – its counter values are taken as they are
                    days = null;
                    production = reading.Production;
                    gridExport = gridExportTotal;
                    effectiveGridImport = null;
                    rates = RatesAt(sortedTariffs, reading.Date);
                }
                else
                {
                    // Calendar-day difference, ignoring time of day. Readings on the same day give
                    // 0.
                    days = (reading.Date.Date - previousResult.Date.Date).Days;
                    production = reading.Production - previousResult.ProductionTotal;
                    gridExport = gridExportTotal - previousResult.GridExportTotal;
                    // Import delta only when both readings have import. Otherwise GridImport and
                    // Autarky stay null.
                    effectiveGridImport = gridImportTotal is not null && previousResult.GridImportTotal is not null
                        ? gridImportTotal.Value - previousResult.GridImportTotal.Value
                        : null;
                    // Zero-day periods use the day's rates, because WeightedRates divides by the
                    // number of days.
                    rates = days > 0
                        ? WeightedRates(sortedTariffs, previousResult.Date, reading.Date)
                        : RatesAt(sortedTariffs, reading.Date);

                    // Negative deltas are kept in the results and only reported as warnings.
                    if (production < 0m)
                    {
                        warnings.Add($"{Format(reading.Date)}: Produktion ist kleiner als bei der vorherigen Ablesung.");
                    }
                    if (gridExport < 0m)
                    {
                        warnings.Add($"{Format(reading.Date)}: Einspeisung ist kleiner als vorher – fehlt ein Zählerwechsel?");
                    }
                    if (effectiveGridImport is < 0m)
                    {
                        warnings.Add($"{Format(reading.Date)}: Bezug ist kleiner als vorher – fehlt ein Zählerwechsel?");
                    }
                }

                // Self-consumption is production minus export. Grid import does not enter into it.
                var selfConsumption = production - gridExport;
                var savings = selfConsumption * rates.ElectricityPrice;
                var feedInRevenue = gridExport * rates.FeedInTariff;
                savingsTotal += savings;
                feedInRevenueTotal += feedInRevenue;

                // Production is the raw reading and is not chained across meter changes.
                var productionTotal = reading.Production;
                var selfConsumptionTotal = productionTotal - gridExportTotal;

                // IsMeterChange is false for the first reading and whenever there are no meters.
                var result = new PeriodResult
                {
                    ReadingId = reading.Id,
                    Date = reading.Date,
                    PreviousDate = previousResult?.Date,
                    Days = days,
                    MeterName = meter?.Name,
                    IsMeterChange = previousResult is not null && meter is not null && previousMeter is not null && meter.Id != previousMeter.Id,
                    Source = reading.Source,
                    Notes = reading.Notes,
                    GridImportReading = reading.GridImport,
                    GridExportReading = reading.GridExport,
                    GridImportTotal = gridImportTotal,
                    GridExportTotal = gridExportTotal,
                    ProductionTotal = productionTotal,
                    SelfConsumptionTotal = selfConsumptionTotal,
                    SelfConsumptionRateTotal = productionTotal > 0m ? selfConsumptionTotal / productionTotal : null,
                    GridImport = effectiveGridImport,
                    GridExport = gridExport,
                    Production = production,
                    SelfConsumption = selfConsumption,
                    SelfConsumptionRate = production > 0m ? selfConsumption / production : null,
                    Autarky = effectiveGridImport is not null && selfConsumption + effectiveGridImport.Value > 0m
                        ? selfConsumption / (selfConsumption + effectiveGridImport.Value)
                        : null,
                    ProductionPerDay = days is { } calendarDays && calendarDays > 0 ? production / calendarDays : null,
                    ElectricityPrice = rates.ElectricityPrice,
                    FeedInTariff = rates.FeedInTariff,
                    Savings = savings,
                    FeedInRevenue = feedInRevenue,
                    BenefitPerDay = days is { } totalDays && totalDays > 0 ? (savings + feedInRevenue) / totalDays : null,
                    SavingsTotal = savingsTotal,
                    FeedInRevenueTotal = feedInRevenueTotal,
                };

                results.Add(result);
                // The next delta is taken against this result's chained totals, not against the
                // raw reading.
                previousResult = result;
                previousMeter = meter;
            }

            return new CalculationResult(results, warnings);
        }

        /// <summary>The tariff that is valid on a given day – the one with the latest validity start that is not after the day.</summary>
        /// <remarks>Days before the first tariff are evaluated with the first tariff, since there is nothing older.</remarks>
        public static Tariff? TariffAt(IReadOnlyList<Tariff> sortedTariffs, DateTime day)
        {
            Tariff? current = null;
            foreach (var tariff in sortedTariffs)
            {
                // Only the dates are compared, so a tariff applies to its whole start day.
                if (tariff.ValidFrom.Date > day.Date)
                {
                    break;
                }
                current = tariff;
            }
            // Null only when no tariffs exist.
            return current ?? sortedTariffs.FirstOrDefault();
        }

        private static (decimal ElectricityPrice, decimal FeedInTariff) RatesAt(IReadOnlyList<Tariff> sortedTariffs, DateTime day)
        {
            var tariff = TariffAt(sortedTariffs, day);
            return tariff is null ? (0m, 0m) : (tariff.ElectricityPrice, tariff.FeedInTariff);
        }

        /// <summary>
        /// Rates that represent a period which – possibly – spans several tariffs.
        /// Every day of the period counts once, starting with the day after the previous
        /// reading (the start day is already accounted for by the previous period) up to
        /// and including the day of the next reading.
        /// </summary>
        private static (decimal ElectricityPrice, decimal FeedInTariff) WeightedRates(
            IReadOnlyList<Tariff> sortedTariffs,
            DateTime start,
            DateTime end)
        {
            decimal electricityPriceSum = 0m;
            decimal feedInTariffSum = 0m;
            int days = 0;
            // Start day excluded, end day included. Example: start 30 Jun, end 3 Jul, new tariff
            // from 2 Jul gives (old + 2 × new) / 3.
            for (var day = start.Date.AddDays(1); day <= end.Date; day = day.AddDays(1))
            {
                var (electricityPrice, feedInTariff) = RatesAt(sortedTariffs, day);
                electricityPriceSum += electricityPrice;
                feedInTariffSum += feedInTariff;
                days++;
            }

            // days is at least 1, because the only caller passes periods with days > 0.
            return (electricityPriceSum / days, feedInTariffSum / days);
        }

        /// <summary>
        /// Fixed culture, so the warning texts do not depend on the machine's settings.
        /// </summary>
        private static string Format(DateTime date) => date.ToString("dd.MM.yyyy", German);

        /// <summary>German number and date formatting, independent from the machine's culture.</summary>
        private static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");
    }
}
