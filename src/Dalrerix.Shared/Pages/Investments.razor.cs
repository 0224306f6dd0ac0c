/*
 * Code-behind for a Blazor page that lists investments and edits them in a dialog. The list loads
 * on init and is reloaded from InvestmentService after every save or delete. Edits go to a
 * separate copy in _edit, so the listed item stays unchanged until a save succeeds. Deletes first
 * close the edit dialog and then ask for confirmation.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Dalrerix.Core.Models;
using Dalrerix.Core.Services;
using Dalrerix.Shared.Components;
using Dalrerix.Shared.Services;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
namespace Dalrerix.Shared.Pages;

public partial class Investments : ComponentBase
{
    /// <summary>
    /// Built once and shared by all page instances: one option per enum value, labelled with its
    /// DisplayName.
    /// </summary>
    private static readonly List<CategoryOption> Categories =
        [.. Enum.GetValues<InvestmentCategory>().Select(c => new CategoryOption(c.DisplayName, c))];

    [Inject] private NotificationService Notify { get; set; } = default!;
    [Inject] private InvestmentService InvestmentData { get; set; } = default!;

    private List<Investment>? _items;
    private Investment _edit = new();
    private bool _dialogVisible;
    private IReadOnlyList<string> _errors = Array.Empty<string>();
    private bool _isNew;
    private ConfirmDialog? _confirm;

    protected override async Task OnInitializedAsync() => _items = await InvestmentData.GetAllAsync();

    private void Edit(Investment? item)
    {
        _isNew = item is null;
        // A null item means a new entry, which defaults to today and Other; an existing item is
        // copied field by field.
        _edit = item is null
            ? new Investment { Date = DateTime.Today, Category = InvestmentCategory.Other }
            : new Investment
            {
                Id = item.Id,
                Name = item.Name,
                Amount = item.Amount,
                Date = item.Date,
                Category = item.Category,
                Notes = item.Notes,
            };
        // Clears errors left over from an earlier dialog session.
        _errors = Array.Empty<string>();
        _dialogVisible = true;
    }

    private async Task SaveAsync()
    {
        var result = await InvestmentData.SaveAsync(_edit);
        // Assigned before the success check, so a failed save shows its errors in the open dialog.
        _errors = result.Errors;
        if (!result.Success) return;

        _dialogVisible = false;
        Notify.Success($"„{_edit.Name}“ gespeichert.");
        _items = await InvestmentData.GetAllAsync();
    }

    private async Task DeleteAsync(Investment item)
    {
        // The edit dialog closes even if the user then cancels the deletion.
        _dialogVisible = false;
        if (!await _confirm!.AskAsync("Position löschen?",
                $"„{item.Name}“ ({Format.Euro(item.Amount)}) wird gelöscht.", confirmText: "Löschen"))
            return;
        await InvestmentData.DeleteAsync(item.Id);
        _items = await InvestmentData.GetAllAsync();
    }

    private sealed record CategoryOption(string Label, InvestmentCategory Value);
}
