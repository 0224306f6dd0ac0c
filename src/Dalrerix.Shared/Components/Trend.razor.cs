namespace Dalrerix.Shared.Components;

using Microsoft.AspNetCore.Components;

public partial class Trend
{
    /// <summary>Aktualwert der Kennzahl.</summary>
    [Parameter] public decimal? Current { get; set; }

    /// <summary>Vergleichswert; ohne beide Werte wird kein Trend gezeigt.</summary>
    [Parameter] public decimal? Previous { get; set; }

    /// <summary>Die Werte sind Anteile; die Änderung wird in Prozentpunkten ausgewiesen.</summary>
    [Parameter] public bool Points { get; set; }

    /// <summary>True: Anstieg ist gut; False: Anstieg ist schlecht.</summary>
    [Parameter] public bool HigherIsBetter { get; set; } = true;

    [Parameter] public string? Title { get; set; }

    /// <summary>
    /// Points: difference ×100, e.g. 0.42 vs 0.40 gives 2.0 Pkt. Otherwise relative change, e.g.
    /// 110 vs 100 gives 10 %. Needs both values set.
    /// </summary>
    private decimal Delta => Points ? (Current!.Value - Previous!.Value) * 100m : (Current!.Value - Previous!.Value) / Previous!.Value * 100m;

    private string? Text
    {
        get
        {
            // No text without both values; a zero comparison value would divide by zero in
            // relative mode.
            if (Current is not decimal || Previous is not decimal || (!Points && Previous == 0))
            {
                return null;
            }

            // An unchanged value shows "±" rather than no sign.
            var sign = Delta > 0 ? "+" : Delta < 0 ? "−" : "±";

            return sign + Math.Abs(Delta).ToString(Points ? "N1" : "N0", Format.German) + (Points ? " Pkt." : " %");
        }
    }

    /// <summary>
    /// Changes under 0.5 count as flat. Otherwise "up" marks a good change, whichever direction
    /// HigherIsBetter favours.
    /// </summary>
    private string Css => Math.Abs(Delta) < 0.5m ? "flat" : Delta > 0 == HigherIsBetter ? "up" : "down";
}
