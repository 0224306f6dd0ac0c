namespace Dalrerix.Shared.Diagnostics;

/// <summary>
/// Die Herkunft eines Berichts: welche Plattform, in welcher Version, auf welchem Gerät.
/// </summary>
/// <param name="Platform">Die Plattform des Clients.</param>
/// <param name="AppVersion">Die Version der App.</param>
/// <param name="OsVersion">Betriebssystem des Geräts.</param>
/// <param name="Device">Hersteller und Modell des Geräts.</param>
public sealed record ClientDescription(string Platform, string AppVersion, string? OsVersion = null, string? Device = null);
