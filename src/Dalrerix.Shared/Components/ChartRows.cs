namespace Dalrerix.Shared.Components;

/// <summary>One dated value on a chart. Null means the value is not known for that point.</summary>
public sealed record ChartPoint(DateTime X, double? Y)
{
    /// <summary>
    /// A null decimal stays null, so an unknown value is not drawn as zero.
    /// </summary>
    public static ChartPoint Of(DateTime x, decimal? y) => new(x, y is { } v ? (double)v : null);
}

/// <summary>One named value on a chart.</summary>
public sealed record CategoryPoint(string X, double? Y)
{
    public static CategoryPoint Of(string x, decimal? y) => new(x, y is { } v ? (double)v : null);
}
