namespace Dalrerix.Shared.Services;

/// <summary>Feste Angaben zum Anbieter der Anwendung.</summary>
public static class AppLinks
{
    /// <summary>Firmenname des Anbieters.</summary>
    public const string CompanyName = "valsarex GmbH";

    /// <summary>Homepage des Anbieters.</summary>
    public const string Homepage = "https://www.valsarex.de";
}
