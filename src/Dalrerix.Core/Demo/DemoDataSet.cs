using System.Collections.Generic;
using Dalrerix.Core.Models;

namespace Dalrerix.Core.Demo
{
    /// <summary>
    /// A complete synthetic dataset: readings, meters, tariffs and investments.
    /// </summary>
    public sealed record DemoDataSet(
        IReadOnlyList<Reading> Readings,
        IReadOnlyList<Meter> Meters,
        IReadOnlyList<Tariff> Tariffs,
        IReadOnlyList<Investment> Investments);
}
