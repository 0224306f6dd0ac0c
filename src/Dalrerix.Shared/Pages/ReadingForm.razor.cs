/*
 * Blazor page that creates a new reading or edits an existing one, depending on whether the route
 * carries a guid. Initialization loads every reading and meter, then either copies the matching
 * reading into the form fields or sets the not-found flag. Saving checks the required values,
 * builds a Reading and passes it to the reading service. On success it shows a notice and returns
 * to the readings list. Deleting first waits for the confirmation dialog.
 */
using Microsoft.AspNetCore.Components;
using Dalrerix.Core.Models;
using Dalrerix.Core.Services;
using Dalrerix.Shared.Components;
using Dalrerix.Shared.Services;

namespace Dalrerix.Shared.Pages;

[Route("/readings/new")]
[Route("/readings/{ReadingId:guid}")]
public partial class ReadingForm : ComponentBase
{
    /// <summary>
    /// Null means a new reading; the value also drives the title and is excluded from the
    /// previous-reading lookup.
    /// </summary>
    [Parameter] public Guid? ReadingId { get; set; }

    [Inject] private ReadingService Readings { get; set; } = null!;
    [Inject] private MeterService Meters { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private NotificationService Notify { get; set; } = null!;

    private List<Reading> _readings = [];
    private List<Meter> _meters = [];
    private bool _loaded;
    private bool _notFound;
    private bool _saving;
    private IReadOnlyList<string> _errors = [];

    private DateTime _date = DateTime.Today;
    private decimal? _gridImport;
    private decimal? _gridExport;
    private decimal? _production;
    private string? _notes;
    private ReadingSource _source;

    /// <summary>
    /// Filled by the component reference in the markup; DeleteAsync dereferences it without a null
    /// check.
    /// </summary>
    private ConfirmDialog? _confirm;

    private string Title => ReadingId.HasValue ? "Ablesung bearbeiten" : "Neue Ablesung";

    /// <summary>
    /// Letzte Ablesung vor dem gewählten Datum – als Anhaltspunkt, ob man sich im Wert vertippt hat.
    /// </summary>
    private Reading? Previous =>
        _readings.LastOrDefault(r => r.Date < _date.Date && r.Id != ReadingId);

    /// <summary>
    /// Der Zähler, in den diese Ablesung fällt – über das Datum des Standes, nicht über Eigenschaften
    /// des Zählers. So zeigt das Formular schon beim Eintragen, welchem Zähler der Wert zugeordnet wird.
    /// </summary>
    private Meter? MeterForDate => _meters.LastOrDefault(m => m.InstalledDate <= _date.Date) ?? _meters.FirstOrDefault();

    protected override async Task OnInitializedAsync()
    {
        _readings = await Readings.GetAllAsync();
        _meters = await Meters.GetAllAsync();

        // An unknown id leaves every field at its default and only sets the not-found flag.
        if (ReadingId is { } id)
        {
            var reading = _readings.FirstOrDefault(r => r.Id == id);
            if (reading is null)
            {
                _notFound = true;
            }
            else
            {
                _date = reading.Date;
                _gridImport = reading.GridImport;
                _gridExport = reading.GridExport;
                _production = reading.Production;
                _notes = reading.Notes;
                _source = reading.Source;
            }
        }

        // Set only after both lists have loaded, so the markup can tell loading apart from empty
        // data.
        _loaded = true;
    }

    private async Task SaveAsync()
    {
        // Grid import may stay empty, but export and production must both be entered.
        if (_gridExport is null || _production is null)
        {
            _errors = ["Bitte mindestens Einspeisung und Produktion eintragen."];
            return;
        }

        _saving = true;
        var result = await Readings.SaveAsync(new Reading
        {
            Id = ReadingId ?? Guid.NewGuid(),
            Date = _date,
            GridImport = _gridImport,
            GridExport = _gridExport.Value,
            Production = _production.Value,
            Notes = string.IsNullOrWhiteSpace(_notes) ? null : _notes.Trim(),
            Source = _source
        });
        _saving = false;

        // Replaces any earlier messages, including the missing-value message.
        _errors = result.Errors;
        if (!result.Success) return;

        Notify.Success($"Ablesung vom {Format.Day(_date)} gespeichert.");
        Nav.NavigateTo("readings");
    }

    private async Task DeleteAsync()
    {
        if (!await _confirm!.AskAsync(
                "Ablesung löschen?",
                $"Die Ablesung vom {Format.Day(_date)} wird gelöscht.",
                "Löschen",
                danger: true))
        {
            return;
        }

        await Readings.DeleteAsync(ReadingId!.Value);
        Notify.Success($"Ablesung vom {Format.Day(_date)} gelöscht.");
        Nav.NavigateTo("readings");
    }

    /// <summary>
    /// Returns an empty string when there is no previous value, so no hint text appears.
    /// </summary>
    private static string Placeholder(decimal? previous) =>
        previous is null ? "" : $"zuletzt {Format.Number(previous.Value, 1)}";
}
