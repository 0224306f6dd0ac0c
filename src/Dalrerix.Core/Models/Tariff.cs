namespace Dalrerix.Core.Models;

/// <summary>
/// Tarifstand ab einem bestimmten Datum. Wirksam ist jeweils der Tarif mit dem
/// größten <see cref="ValidFrom"/>, der nicht nach dem Stichtag der Ablesung liegt.
/// </summary>
public class Tariff
{
    /// <summary>
    /// Defaults to a fresh id, so SaveAsync inserts a new instance and updates only one whose id
    /// already exists.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>Beginn der Gültigkeit. Alter Tarif gilt bis einen Tag vorher.</summary>
    public DateTime ValidFrom { get; set; }

    /// <summary>Arbeitspreis in EUR/kWh (0,329 EUR = 32,9 Cent). Maßgeblich sind immer die Euro.</summary>
    public decimal ElectricityPrice { get; set; }

    /// <summary>Einspeisevergütung in EUR/kWh.</summary>
    public decimal FeedInTariff { get; set; }

    public string? ProviderName { get; set; }
    public string? Notes { get; set; }
}
