using Dalrerix.Core.Calculation;
using Dalrerix.Core.Models;

namespace Dalrerix.Core.Calculation
{
    /// <summary>
    /// The outcome of a calculation run: one result per reading period, plus warnings that
    /// describe inconsistencies found in the readings.
    /// </summary>
    /// <param name="Periods">
    /// All periods in chronological order. The first period has no predecessor and is based on
    /// the counter values of the first reading alone.
    /// </param>
    /// <param name="Warnings">Human-readable, German hints about the calculation – empty when everything is consistent.</param>
    public sealed record CalculationResult(
        IReadOnlyList<PeriodResult> Periods,
        IReadOnlyList<string> Warnings)
    {
        /// <summary>The result for an empty set of readings.</summary>
        public static CalculationResult Empty { get; } = new([], []);
    }
}
