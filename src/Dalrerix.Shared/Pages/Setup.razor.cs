using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Dalrerix.Core.Calculation;
using Dalrerix.Core.Models;
using Dalrerix.Core.Services;
using Dalrerix.Shared.Components;
using Dalrerix.Shared.Services;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Inputs;

namespace Dalrerix.Shared.Pages;

// Einrichtung für Ersteinsteiger. Der Assistent sammelt erst alles, dann speichert er alles
// auf einmal (SetupService.ApplyAsync), damit ein halb ausgefüllter Stand nie in der echten
// Datenbank landet.
public partial class Setup
{
    private static readonly string[] Steps =
        ["Anlage", "Tarif", "Zähler", "Ablesung", "Fertig"];

    private static int LastStep => Steps.Length - 1;

    private readonly SetupInput _input = new() { ReadingDate = DateTime.Today };
    /// <summary>
    /// Step 0 counts as visited from the start.
    /// </summary>
    private readonly HashSet<int> _visited = [0];

    private SetupStatus? _status;
    private SetupEvaluation? _evaluation;
    private decimal? _priceCent;
    private decimal? _feedInCent;
    private int _step;
    private bool _saving;

    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private NotificationService Notify { get; set; } = default!;
    [Inject] private SetupService SetupData { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        _status = await SetupData.GetStatusAsync();

        // Only a single existing meter is prefilled; with none or several, the meter fields stay
        // empty.
        if (_status.Meters.Count == 1)
        {
            _input.MeterName = _status.Meters[0].Name;
            _input.MeterNumber = _status.Meters[0].MeterNumber;
        }
    }

    /// <summary>
    /// Missing amounts count as 0 and the subsidy is subtracted, e.g. 10000 + 5000 - 2000 = 13000.
    /// </summary>
    private decimal InvestmentTotal =>
        (_input.PvSystemCost ?? 0) + (_input.BatteryCost ?? 0) - (_input.Subsidy ?? 0);

    /// <summary>
    /// Uses the commissioning date, else the reading date if a reading is entered, else today.
    /// </summary>
    private DateTime StartDate =>
        _input.CommissioningDate ?? (_input.HasReading ? _input.ReadingDate : null) ?? DateTime.Today;

    private async Task GoToAsync(int step)
    {
        // Steps outside 0..4 are clamped; reaching the last step evaluates the input.
        _step = Math.Clamp(step, 0, LastStep);
        _visited.Add(_step);

        if (_step == LastStep)
            await EvaluateAsync();
    }

    private Task SkipAsync()
    {
        switch (_step)
        {
            // Skipping the tariff or reading step clears what was typed there, so it isn't
            // applied; other steps just advance.
            case 1:
                _input.ProviderName = null;
                _priceCent = null;
                _feedInCent = null;
                break;
            case 3:
                _input.GridImport = null;
                _input.GridExport = null;
                _input.Production = null;
                break;
        }

        return GoToAsync(_step + 1);
    }

    // Preise vom Cent-Feld ordentlich umrechnen – der Benutzer tippt Cent je kWh.
    private async Task EvaluateAsync()
    {
        // The user enters cent per kWh, e.g. 32.5 becomes 0.325 €/kWh.
        _input.ElectricityPrice = _priceCent is null ? null : _priceCent.Value / 100m;
        _input.FeedInTariff = _feedInCent is null ? null : _feedInCent.Value / 100m;
        _evaluation = await SetupData.EvaluateAsync(_input);
    }

    private async Task FinishAsync()
    {
        _saving = true;
        // Converts the prices again so ApplyAsync gets the current cent fields.
        await EvaluateAsync();
        var result = await SetupData.ApplyAsync(_input);
        _saving = false;

        if (!result.Success)
        {
            // Save errors replace the evaluation's errors so they appear on the summary.
            _evaluation = _evaluation! with { Errors = result.Errors };
            return;
        }

        Notify.Success("Dalrerix ist eingerichtet.");
        Nav.NavigateTo("");
    }

    private static string ReadingSummary(SetupPlan plan)
    {
        var start = plan.StartReading;
        var current = plan.CurrentReading;

        if (current is not null && start is not null)
        {
            return $"Startwerte am {Format.Day(start.Date)}, aktuelle Stände vom {Format.Day(current.Date)} " +
                   $"({Format.Kwh(current.Production, 0)} Produktion)";
        }

        // A lone current reading counts as start values only when it carries the start-reading
        // note.
        if (current is not null && current.Notes == SetupService.StartReadingNote)
            return $"Startwerte am {Format.Day(current.Date)}, aktuelle Stände später";

        if (current is not null)
            return $"{Format.Day(current.Date)}: {Format.Kwh(current.Production, 0)} Produktion";

        return "später";
    }

    /// <summary>
    /// E.g. 0.325 gives 32.5 ct/kWh, with at most two decimals in Format.German.
    /// </summary>
    private static string Cent(decimal euroPerKwh) =>
        (euroPerKwh * 100m).ToString("0.##", Format.German) + " ct/kWh";
}
