namespace Dalrerix.Core.Models;

/// <summary>What a recorded purchase pays for.</summary>
public enum InvestmentCategory
{
    /// <summary>Solar panels and the installation itself.</summary>
    PvSystem,

    /// <summary>Battery storage.</summary>
    Battery,

    /// <summary>Energy manager.</summary>
    EnergyManager,

    /// <summary>Installation grant or subsidy.</summary>
    Subsidy,

    /// <summary>Anything else that is part of what the PV system costs.</summary>
    Other
}
