using Syncfusion.Blazor;

namespace Dalrerix.Shared.Services;

/// <summary>
/// Was ein Farbwert *bedeutet*, unabhängig davon, welcher Schatten gerade gilt: die
/// Markenfarbe ist grün, der Wert des Vorjahres ist gedämpft, Ausgaben sind orange.
/// </summary>
public sealed record UiTheme(bool IsDark)
{
    /// <summary>
    /// Shared instance used before the browser theme is known.
    /// </summary>
    public static UiTheme Light { get; } = new(false);

    public Theme ChartTheme => IsDark ? Theme.Fluent2Dark : Theme.Fluent2;

    public string Green => "#1D9274";

    public string GreenSoft => IsDark ? "#0E644E" : "#C7E4DD";

    /// <summary>
    /// In dark mode Navy takes the value that PreviousYear has in light mode.
    /// </summary>
    public string Navy => IsDark ? "#8A9CAF" : "#14385F";

    public string Orange => "#BE5900";

    public string PreviousYear => IsDark ? "#46595B" : "#8A9CAF";

    public string OlderYear => IsDark ? "#354345" : "#CFD8D9";

    public string Text => IsDark ? "#9DABAC" : "#6A7879";

    public string GridLine => IsDark ? "#1D3C42" : "#EAEFF0";

    /// <summary>Spur des Fortschrittsrings: in beiden Schatten derselbe Wert.</summary>
    public string RingTrack => "rgba(252,254,253,0.22)";

    /// <summary>
    /// Same value in both shades, like RingTrack.
    /// </summary>
    public string RingProgress => "#C7E4DD";
}
