namespace Dalrerix.Core.Models;

/// <summary>Abteilung einer Investition, mit der das investierte Kapital aufgeschlüsselt wird.</summary>
public enum InvestmentCategory
{
    /// <summary>Anything else that is part of what the PV system costs.</summary>
    Other,

    /// <summary>Solar panels and the installation itself.</summary>
    PvSystem,

    /// <summary>Battery storage.</summary>
    Battery,

    /// <summary>Energy manager.</summary>
    EnergyManager,

    /// <summary>Installation grant or subsidy.</summary>
    Subsidy
}

/// <summary>
/// DisplayName and FromDisplayName map the enum to its German UI text and back.
/// </summary>
public static class InvestmentCategoryExtensions
{
    extension(InvestmentCategory category)
    {
        /// <summary>Name der Abteilung für die Oberfläche und den Excel-Export.</summary>
        public string DisplayName => category switch
        {
            InvestmentCategory.PvSystem      => "PV-Anlage",
            InvestmentCategory.Battery       => "Batteriespeicher",
            InvestmentCategory.EnergyManager => "Energiemanager",
            InvestmentCategory.Subsidy       => "Förderung / Zuschuss",
            _                                => "Sonstiges"
        };
    }

    /// <summary>
    /// Exact, case-sensitive match on DisplayName. Unknown text falls back to Other, so renaming a
    /// display text makes strings stored under the old name read back as Other.
    /// </summary>
    public static InvestmentCategory FromDisplayName(string displayName) => Enum
        .GetValues<InvestmentCategory>()
        .FirstOrDefault(c => c.DisplayName == displayName, InvestmentCategory.Other);
}

/// <summary>
/// Einzelposten der Investitionen: eine Kauf- oder Förderposition.
/// Der Betrag kann negativ sein (z. B. Rückzahlung).
/// </summary>
public class Investment
{
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>Bezeichnung der Position.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Eingesetztes Kapital in Euro; negativ bei Erstattungen.</summary>
    public decimal Amount { get; set; }

    /// <summary>Datum der Zahlung bzw. des Zuschusseingangs.</summary>
    public DateTime Date { get; set; }

    /// <summary>
    /// New entries default to Other, which is also where unknown display names land.
    /// </summary>
    public InvestmentCategory Category { get; set; } = InvestmentCategory.Other;
    public string? Notes { get; set; }
}
