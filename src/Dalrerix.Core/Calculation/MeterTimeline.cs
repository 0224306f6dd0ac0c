using Dalrerix.Core.Models;

namespace Dalrerix.Core.Calculation;

/// <summary>
/// Verkettung aller Zählerblöcke zu einer durchgehenden Skala.
///
/// Jeder Zähler erhält als Versatz die Summe der Netzbezugs- und Einspeisezuwächse aller
/// vorher eingebauten Zähler, jeweils vom Anfangsstand bis zum Endstand bzw. bis zum
/// letzten Messstand auf diesem Zähler.
/// </summary>
public sealed class MeterTimeline
{
    /// <summary>
    /// Sorted by installation date. MeterFor and the offsets both rely on this order.
    /// </summary>
    private readonly List<Meter> _meters;
    /// <summary>
    /// For each meter id, the import and export increments summed over all meters installed before
    /// it.
    /// </summary>
    private readonly Dictionary<Guid, (decimal GridImport, decimal GridExport)> _offsets = new();

    private MeterTimeline(List<Meter> meters) => _meters = meters;

    public IReadOnlyList<Meter> Meters => _meters;

    public static MeterTimeline Build(IEnumerable<Meter> meters, IEnumerable<Reading> readings)
    {
        var timeline = new MeterTimeline(meters.OrderBy(m => m.InstalledDate).ToList());
        var readingsInOrder = readings.OrderBy(r => r.Date).ToList();

        decimal importBefore = 0;
        decimal exportBefore = 0;
        for (int i = 0; i < timeline._meters.Count; i++)
        {
            Meter meter = timeline._meters[i];
            // The offset is stored before this meter's own increments are added, so the first
            // meter gets (0, 0).
            timeline._offsets[meter.Id] = (importBefore, exportBefore);

            // Readings dated before the first installation are assigned to the first meter,
            // because MeterFor falls back to it.
            var onMeter = readingsInOrder
                .Where(r => timeline.MeterFor(r.Date)?.Id == meter.Id)
                .ToList();

            // End value: the recorded final value, else the last reading on the meter that has
            // import, else the initial value (no increment). Export needs no such filter because
            // it is never null.
            decimal finalImport = meter.FinalGridImport
                ?? onMeter.LastOrDefault(r => r.GridImport.HasValue)?.GridImport
                ?? meter.InitialGridImport;
            decimal finalExport = meter.FinalGridExport
                ?? onMeter.LastOrDefault()?.GridExport
                ?? meter.InitialGridExport;

            importBefore += finalImport - meter.InitialGridImport;
            exportBefore += finalExport - meter.InitialGridExport;
        }

        return timeline;
    }

    /// <summary>Einbautag ist der erste Tag, den der Zähler mitmisst.</summary>
    public Meter? MeterFor(DateTime date) =>
        _meters.Count == 0
            ? null
            : _meters.LastOrDefault(m => m.InstalledDate.Date <= date.Date) ?? _meters[0];

    /// <summary>
    /// Netzbezug eines Messstands auf der verketteten Skala; ohne Netzbezugswert null.
    /// </summary>
    public decimal? EffectiveGridImport(Reading reading)
    {
        if (reading.GridImport is not { } value)
        {
            return null;
        }
        Meter? meter = MeterFor(reading.Date);
        // Example: meter A runs from 100 to 1100, so B's offset is 1000. A reading of 50 on B,
        // which started at 20, gives 1000 + 50 - 20 = 1030.
        return meter is null ? value : _offsets[meter.Id].GridImport + value - meter.InitialGridImport;
    }

    /// <summary>
    /// Einspeisung eines Messstands auf der verketteten Skala.
    /// </summary>
    public decimal EffectiveGridExport(Reading reading)
    {
        // With no meters at all, the raw counter value is returned.
        Meter? meter = MeterFor(reading.Date);
        return meter is null
            ? reading.GridExport
            : _offsets[meter.Id].GridExport + reading.GridExport - meter.InitialGridExport;
    }
}
