namespace Dalrerix.Core.Services;

/// <summary>
/// Ein Zählertausch: neuer Zähler mit seinem Anfangswert und die
/// Abschlussablesung des alten.
/// </summary>
public sealed record MeterChange(
    DateTime ChangeDate,
    decimal? OldFinalGridImport,
    decimal? OldFinalGridExport,
    string NewName,
    string? NewMeterNumber,
    decimal NewInitialGridImport,
    decimal NewInitialGridExport);
