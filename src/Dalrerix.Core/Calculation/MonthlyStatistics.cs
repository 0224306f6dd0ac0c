using Dalrerix.Core.Models;

namespace Dalrerix.Core.Calculation;

public static class MonthlyStatistics
{
    /// <summary>
    /// Minimum period length, in days, for the production-per-day record.
    /// </summary>
    private const int MinDaysForPeriodRecord = 7;
    /// <summary>
    /// Minimum measured days a month needs before it can hold an autarky or self-consumption-rate
    /// record.
    /// </summary>
    private const int MinDaysForRateRecord = 25;

    /// <summary>
    /// Splits each period over the calendar months it covers: additive values
    /// (production, export, self-consumption, import, savings, revenue) are
    /// pro-rata to the days in each month. Rates are derived from the summed values.
    /// </summary>
    public static List<MonthSummary> SummarizeMonths(IReadOnlyList<PeriodResult> periods)
    {
        var buckets = new SortedDictionary<DateTime, Accumulator>();

        foreach (var p in periods)
        {
            // Skips the first reading (Days null), zero-day periods and periods with no
            // predecessor date.
            if (p.Days is not (> 0 and var days) || p.PreviousDate is not { } start)
                continue;

            // Days 1..Days after the start are counted, because the start day belongs to the
            // previous period. Example: start 30 Jan with 3 days gives Jan 1 day and Feb 2 days.
            var parts = Enumerable.Range(1, days)
                .GroupBy(i =>
                {
                    var day = start.Date.AddDays(i);
                    return new DateTime(day.Year, day.Month, 1);
                })
                .Select(g => (Month: g.Key, Days: g.Count()))
                .ToList();

            // The remainder starts as the whole period. A missing import counts as 0 here but is
            // flagged through HasValue when the share is added.
            var remainder = new Share(p.Production, p.GridExport, p.SelfConsumption,
                p.GridImport ?? 0, p.Savings, p.FeedInRevenue);

            for (var i = 0; i < parts.Count; i++)
            {
                // The last month takes what is left, so rounding never loses
                // units - the month totals always add up to the period.
                var share = i == parts.Count - 1
                    ? remainder
                    : Share.Part(p, parts[i].Days, days);
                remainder = remainder.Minus(share);

                if (!buckets.TryGetValue(parts[i].Month, out var acc))
                    buckets[parts[i].Month] = acc = new Accumulator();
                acc.Add(parts[i].Days, share, p.GridImport.HasValue);
            }
        }

        // SortedDictionary yields months in ascending order. CompareLastMonth and
        // CompareYearToDate rely on this when they take the last entry.
        return buckets.Select(m => new MonthSummary
        {
            Year = m.Key.Year,
            Month = m.Key.Month,
            Totals = m.Value.ToTotals(DateTime.DaysInMonth(m.Key.Year, m.Key.Month)),
        }).ToList();
    }

    /// <summary>
    /// The yearly totals sum the calendar-month apportioned months, so every
    /// kWh of production / import / export is counted in exactly one calendar
    /// month (and therefore in exactly one calendar year).
    /// </summary>
    public static List<YearSummary> SummarizeYears(IReadOnlyList<MonthSummary> months) =>
        months.GroupBy(m => m.Year)
            .Select(g => new YearSummary
            {
                Year = g.Key,
                Totals = Combine(g.Select(m => m.Totals),
                    DateTime.IsLeapYear(g.Key) ? 366 : 365),
            })
            .ToList();

    /// <summary>
    /// Best month, year and period in absolute values. The month autarky / rate
    /// records only count months with at least ~25 days of measurement, so a
    /// single sunny day on day one cannot win. The period production record
    /// only counts periods of at least a week. The yearly production record only
    /// counts complete calendar years.
    /// </summary>
    public static PvRecords FindRecords(
        IReadOnlyList<PeriodResult> periods,
        IReadOnlyList<MonthSummary> months,
        IReadOnlyList<YearSummary> years)
    {
        // Months with fewer than 25 measured days can still win the production and benefit
        // records.
        var rateMonths = months.Where(m => m.Totals.Days >= MinDaysForRateRecord).ToList();

        // MaxBy gives null when nothing qualifies. On ties the first, and therefore earliest,
        // entry wins.
        return new PvRecords(
            BestProductionMonth: months.MaxBy(m => m.Totals.Production),
            BestBenefitMonth: months.MaxBy(m => m.Totals.Benefit),
            BestAutarkyMonth: rateMonths.Where(m => m.Totals.Autarky != null)
                .MaxBy(m => m.Totals.Autarky),
            BestSelfConsumptionRateMonth: rateMonths
                .Where(m => m.Totals.SelfConsumptionRate != null)
                .MaxBy(m => m.Totals.SelfConsumptionRate),
            BestProductionPerDay: periods
                .Where(p => p.Days >= MinDaysForPeriodRecord)
                .MaxBy(p => p.ProductionPerDay),
            BestYear: years.Where(y => y.Totals.IsComplete)
                .MaxBy(y => y.Totals.Production));
    }

    /// <summary>
    /// Latest complete month (or else the latest month) versus the same month
    /// of the previous year, in raw values.
    /// </summary>
    public static MonthComparison? CompareLastMonth(IReadOnlyList<MonthSummary> months)
    {
        // Without any complete month, the latest month is compared even if it is partial.
        var current = months.LastOrDefault(m => m.Totals.IsComplete) ?? months.LastOrDefault();
        if (current == null)
            return null;

        // Null when the same month a year earlier has no data.
        var previous = months.FirstOrDefault(m =>
            m.Year == current.Year - 1 && m.Month == current.Month);

        return new MonthComparison(current, previous);
    }

    /// <summary>
    /// January..reading month of the current year versus the same months of the
    /// previous year. The previous year only qualifies if every month of it was
    /// complete and is present (a partial install would degrade the comparison);
    /// otherwise Previous is null.
    /// </summary>
    public static YearToDateComparison? CompareYearToDate(
        IReadOnlyList<MonthSummary> months)
    {
        // Without any complete month there is no comparison. The current year's months are not
        // checked for completeness.
        var reference = months.LastOrDefault(m => m.Totals.IsComplete);
        if (reference == null)
            return null;

        var current = months.Where(m =>
            m.Year == reference.Year && m.Month <= reference.Month).ToList();

        var previous = months.Where(m =>
            m.Year == reference.Year - 1 && m.Month <= reference.Month).ToList();

        // The previous year must have all months January..reference, all complete. Example: for a
        // May reference, 5 complete months are required.
        var previousNotComplete = previous.Count != reference.Month
            || previous.Any(m => !m.Totals.IsComplete);

        // Calendar days may differ between the two years. Example: January–March is 91 days in
        // 2024 and 90 days in 2023.
        var currentCalendarDays = Enumerable.Range(1, reference.Month)
            .Sum(m => DateTime.DaysInMonth(reference.Year, m));
        var previousCalendarDays = Enumerable.Range(1, reference.Month)
            .Sum(m => DateTime.DaysInMonth(reference.Year - 1, m));

        return new YearToDateComparison(
            reference.Year,
            reference.Month,
            Combine(current.Select(m => m.Totals), currentCalendarDays),
            previousNotComplete ? null : Combine(previous.Select(m => m.Totals), previousCalendarDays));
    }

    // Rates (self-consumption, autarky) are derived from the summed values, so
    // combined totals are exact - not averages of the period rates.
    private static PeriodTotals Combine(IEnumerable<PeriodTotals> parts, int calendarDays)
    {
        // Materialized once, because the parts are enumerated for every sum.
        var list = parts.ToList();

        // GridImport is null if any part lacks it. The autarky sums still cover the parts where
        // import was known.
        return new PeriodTotals
        {
            Days = list.Sum(t => t.Days),
            CalendarDays = calendarDays,
            Production = list.Sum(t => t.Production),
            GridExport = list.Sum(t => t.GridExport),
            SelfConsumption = list.Sum(t => t.SelfConsumption),
            GridImport = list.All(t => t.GridImport != null) ? list.Sum(t => t.GridImport) : null,
            Savings = list.Sum(t => t.Savings),
            FeedInRevenue = list.Sum(t => t.FeedInRevenue),
            AutarkySelfConsumption = list.Sum(t => t.AutarkySelfConsumption),
            AutarkyGridImport = list.Sum(t => t.AutarkyGridImport),
        };
    }

    /// <summary>One period's (or calendar month's) share of the additive values.</summary>
    private readonly record struct Share(
        decimal Production,
        decimal GridExport,
        decimal SelfConsumption,
        decimal GridImport,
        decimal Savings,
        decimal FeedInRevenue)
    {
        /// <summary>
        /// Multiplying before dividing keeps the decimal precision. Example: 10 kWh over 3 one-day
        /// months gives 3.333… twice, and the remainder gives the last month 3.333…4.
        /// </summary>
        public static Share Part(PeriodResult p, int partDays, int days) => new(
            p.Production * partDays / days,
            p.GridExport * partDays / days,
            p.SelfConsumption * partDays / days,
            (p.GridImport ?? 0) * partDays / days,
            p.Savings * partDays / days,
            p.FeedInRevenue * partDays / days);

        public Share Minus(Share s) => new(
            Production - s.Production,
            GridExport - s.GridExport,
            SelfConsumption - s.SelfConsumption,
            GridImport - s.GridImport,
            Savings - s.Savings,
            FeedInRevenue - s.FeedInRevenue);
    }

    /// <summary>Sums of the additive values per calendar month.</summary>
    private sealed class Accumulator
    {
        private int _days;
        private decimal _production, _export, _selfConsumption, _import, _savings, _revenue;
        private decimal _autarkySelf, _autarkyImport;

        // True while every add had a satellite reading behind it.
        private bool _importComplete = true;

        /// <summary>
        /// A share without known import still adds every other value.
        /// </summary>
        public void Add(int days, Share share, bool importKnown)
        {
            _days += days;
            _production += share.Production;
            _export += share.GridExport;
            _selfConsumption += share.SelfConsumption;
            _savings += share.Savings;
            _revenue += share.FeedInRevenue;

            if (importKnown)
            {
                // The autarky inputs come only from shares with a known import, so their ratio
                // never mixes in a missing import.
                _import += share.GridImport;
                _autarkySelf += share.SelfConsumption;
                _autarkyImport += share.GridImport;
            }
            else
            {
                // Once false it stays false, making the whole month's GridImport null.
                _importComplete = false;
            }
        }

        public PeriodTotals ToTotals(int calendarDays) => new()
        {
            Days = _days,
            CalendarDays = calendarDays,
            Production = _production,
            GridExport = _export,
            SelfConsumption = _selfConsumption,
            GridImport = _importComplete ? _import : null,
            Savings = _savings,
            FeedInRevenue = _revenue,
            AutarkySelfConsumption = _autarkySelf,
            AutarkyGridImport = _autarkyImport,
        };
    }
}
