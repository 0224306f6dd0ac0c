/*
 * Shows the calculated reading periods in reverse order with any calculation warnings, and deletes
 * a reading after confirmation. Initialisation and each deletion call LoadAsync, which reruns the
 * full calculation.
 */
using Microsoft.AspNetCore.Components;
using Dalrerix.Core.Calculation;
using Dalrerix.Core.Services;
using Dalrerix.Shared.Components;
using Dalrerix.Shared.Services;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;

namespace Dalrerix.Shared.Pages;

/// <summary>Route /readings - list of all readings with calculated values.</summary>
public partial class Readings : ComponentBase
{
    [Inject] private NavigationManager            Nav          { get; set; } = null!;
    [Inject] private NotificationService          Notify       { get; set; } = null!;
    [Inject] private ReadingService               ReadingData  { get; set; } = null!;
    [Inject] private CalculationService           Calculation  { get; set; } = null!;

    /// <summary>
    /// Stays null until the first calculation finishes.
    /// </summary>
    private List<PeriodResult>?                   _periods;
    private IReadOnlyList<string>                 _warnings = Array.Empty<string>();
    private ConfirmDialog                         _confirm = null!;

    protected override Task OnInitializedAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        var calc = await Calculation.CalculateAsync();
        // Reversing puts the calculation's last period first, so periods A, B, C are listed as C,
        // B, A.
        _periods = calc.Periods.Reverse().ToList();
        _warnings = calc.Warnings;
    }

    private async Task DeleteAsync(PeriodResult p)
    {
        bool sure = await _confirm.AskAsync("Ablesung löschen?", $"Die Ablesung vom {Format.Day(p.Date)} wird gelöscht.", "Löschen", true);
        // On cancel, nothing is deleted and no notice is shown.
        if (!sure) return;
        // Deletes the reading behind the period, identified by ReadingId.
        await ReadingData.DeleteAsync(p.ReadingId);
        Notify.Success($"Ablesung vom {Format.Day(p.Date)} gelöscht.");
        // Recalculates so the list and warnings reflect the deletion.
        await LoadAsync();
    }
}
