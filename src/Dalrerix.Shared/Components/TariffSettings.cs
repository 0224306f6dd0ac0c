/*
 * Loads every tariff from TariffService on init, picks the one in force today through
 * PvCalculator.TariffAt and keeps the list sorted newest-first for display. Clicking "Neuer Tarif"
 * or a list row calls Edit, which fills a private working copy and opens a modal Syncfusion dialog
 * whose inputs write straight into that copy. Saving or deleting goes through TariffService and
 * then reloads, so the "aktuell" chip and the ordering are recomputed from stored data. Deletion
 * first asks through a ConfirmDialog whose reference is captured while rendering.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dalrerix.Core.Calculation;
using Dalrerix.Core.Models;
using Dalrerix.Core.Services;
using Dalrerix.Shared.Services;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace Dalrerix.Shared.Components;

/// <summary>
/// Editor for the electricity tariff history (first tab of the settings page).
/// A tariff is valid from its date until the next one starts; without any tariff,
/// savings and feed-in compensation are computed at 0 €.
/// </summary>
public class TariffSettings : ComponentBase
{
    [Inject] private NotificationService Notify { get; set; } = default!;
    [Inject] private TariffService Tariffs { get; set; } = default!;

    /// <summary>
    /// Null until the first load completes; rendering treats null (show nothing) differently from
    /// an empty list (show the warning notice).
    /// </summary>
    private List<Tariff>? _tariffs;
    /// <summary>
    /// Chosen from the unsorted list by PvCalculator.TariffAt for today; used to mark the "aktuell"
    /// row by Id and to prefill prices for a new tariff. Null when no tariff applies today.
    /// </summary>
    private Tariff? _current;
    /// <summary>
    /// Working copy bound to the dialog inputs; list entries are never edited in place, so
    /// cancelling leaves the displayed tariffs unchanged.
    /// </summary>
    private Tariff _edit = new();
    /// <summary>
    /// Messages from the last save, shown by ErrorList inside the dialog; reset to empty each time
    /// the dialog is opened.
    /// </summary>
    private IReadOnlyList<string> _errors = Array.Empty<string>();
    private bool _dialogVisible;
    /// <summary>
    /// Drives the dialog header text and whether the Löschen button is rendered.
    /// </summary>
    private bool _isNew;

    /// <summary>
    /// Assigned by the reference capture at the end of BuildRenderTree, so it stays null until the
    /// first render has happened.
    /// </summary>
    private ConfirmDialog? _confirm;

    protected override Task OnInitializedAsync() => LoadAsync();

    /// <summary>
    /// Called on init and after each save or delete. TariffAt receives the full list before
    /// sorting; the sorted copy replaces _tariffs only after the awaited fetch returns.
    /// </summary>
    private async Task LoadAsync()
    {
        var all = await Tariffs.GetAllAsync();
        _current = PvCalculator.TariffAt(all, DateTime.Today);
        _tariffs = all.OrderByDescending(t => t.ValidFrom).ToList();
    }

    private void Edit(Tariff? tariff)
    {
        // A null argument means the dialog creates a new tariff.
        _isNew = tariff is null;
        // A new tariff starts today with the current tariff's prices, e.g. 0.3290 and 0.0820
        // carried over, or 0 and 0 when none is in force. An existing tariff is copied field by
        // field, Id included, so edits touch only the copy.
        _edit = tariff is null
            ? new Tariff
            {
                ValidFrom = DateTime.Today,
                ElectricityPrice = _current?.ElectricityPrice ?? 0m,
                FeedInTariff = _current?.FeedInTariff ?? 0m,
            }
            : new Tariff
            {
                Id = tariff.Id,
                ValidFrom = tariff.ValidFrom,
                ElectricityPrice = tariff.ElectricityPrice,
                FeedInTariff = tariff.FeedInTariff,
                ProviderName = tariff.ProviderName,
                Notes = tariff.Notes,
            };
        // Clears messages left from an earlier failed save so they do not show in a freshly opened
        // dialog.
        _errors = Array.Empty<string>();
        _dialogVisible = true;
    }

    private async Task SaveAsync()
    {
        // Errors are taken before the success check so a failed save shows its messages while the
        // dialog stays open.
        var result = await Tariffs.SaveAsync(_edit);
        _errors = result.Errors;
        if (!result.Success)
            return;

        _dialogVisible = false;
        Notify.Success($"Tarif ab {Format.Day(_edit.ValidFrom)} gespeichert.");
        // Reloading recomputes the current tariff and the order, since a new ValidFrom may change
        // which tariff is in force today.
        await LoadAsync();
    }

    private async Task DeleteAsync(Tariff tariff)
    {
        // The editor is hidden before the confirmation appears; if the user declines, it stays
        // closed and unsaved changes in _edit are dropped.
        _dialogVisible = false;
        var confirmed = await _confirm!.AskAsync(
            "Tarif löschen?",
            $"Der Tarif ab {Format.Day(tariff.ValidFrom)} wird gelöscht. Alle Auswertungen werden neu berechnet.",
            "Löschen", true);
        if (!confirmed)
            return;

        // Called with _edit, whose Id was copied from the list entry in Edit.
        await Tariffs.DeleteAsync(tariff.Id);
        await LoadAsync();
    }

    /// <summary>
    /// Sequence numbers are fixed per source position, even inside the loop, because the renderer
    /// diffs by them; new elements need new unique numbers rather than renumbering existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // markup: tab pane with history + add button + editor dialog
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tab-pane stack");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "toolbar");
        builder.AddMarkupContent(4, "<p>Arbeitspreis (brutto, ohne Grundpreis) und Einspeisevergütung gelten ab " +
            "dem Stichtag. Liegt ein Wechsel mitten in einem Ablesezeitraum, wird tagesgenau anteilig gerechnet.</p>\r\n        ");
        builder.OpenComponent<SfButton>(5);
        builder.AddComponentParameter(6, "CssClass", "e-primary btn-with-icon");
        // Edit(null) opens the dialog in new-tariff mode.
        builder.AddComponentParameter(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(null)));
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Icon>(9);
            content.AddComponentParameter(10, "Name", "plus");
            content.AddComponentParameter(11, "Size", 20);
            content.CloseComponent();
            content.AddContent(12, "Neuer Tarif");
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // Matches only a loaded, empty list; while _tariffs is still null neither the notice nor
        // the list is rendered.
        if (_tariffs is { Count: 0 })
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "notice warning");
            builder.OpenComponent<Icon>(15);
            builder.AddComponentParameter(16, "Name", "warning");
            builder.AddComponentParameter(17, "Size", 20);
            builder.CloseComponent();
            builder.AddMarkupContent(18, "<span>Noch kein Tarif hinterlegt – ohne Tarif werden Ersparnis und Vergütung mit 0 € gerechnet.</span>");
            builder.CloseElement();
        }
        else if (_tariffs is not null)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "list");

            // Each handler closes over its own loop variable, so clicking a row opens exactly that
            // tariff.
            foreach (var tariff in _tariffs)
            {
                builder.OpenElement(21, "a");
                builder.AddAttribute(22, "class", "list-item");
                // The empty href plus the preventDefault flag keep the anchor from navigating, so
                // a click only runs Edit.
                builder.AddAttribute(23, "href", "");
                builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(tariff)));
                builder.AddEventPreventDefaultAttribute(25, "onclick", true);

                builder.OpenElement(26, "span");
                builder.AddAttribute(27, "class", "list-title");
                builder.AddMarkupContent(28, "\r\n                        ab ");
                builder.AddContent(29, Format.Day(tariff.ValidFrom));
                // Compared by Id; when _current is null, the comparison is false for every row and
                // no chip appears.
                if (tariff.Id == _current?.Id)
                {
                    builder.AddMarkupContent(30, "<span class=\"chip success\">aktuell</span>");
                }
                builder.CloseElement();

                builder.AddMarkupContent(31, "\r\n                    ");
                builder.OpenElement(32, "span");
                builder.AddAttribute(33, "class", "list-meta");
                builder.OpenElement(34, "span");
                builder.AddAttribute(35, "class", "nowrap");
                builder.AddMarkupContent(36, "Vergütung ");
                builder.AddContent(37, Format.Rate(tariff.FeedInTariff));
                builder.CloseElement();
                // The separator is added only for a non-null provider name; an empty string still
                // produces " · ".
                builder.AddContent(38, tariff.ProviderName is null ? "" : $" · {tariff.ProviderName}");
                builder.CloseElement();

                builder.AddMarkupContent(39, "\r\n                    ");
                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", "list-amount");
                // The electricity price is the row's highlighted amount; the feed-in tariff sits
                // in the meta line.
                builder.AddContent(42, Format.Rate(tariff.ElectricityPrice));
                builder.OpenComponent<Icon>(43);
                builder.AddComponentParameter(44, "Name", "chevron-right");
                builder.AddComponentParameter(45, "Size", 18);
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement(); // tab-pane

        builder.AddMarkupContent(46, "\r\n\r\n");
        // editor dialog
        builder.OpenComponent<SfDialog>(47);
        builder.AddComponentParameter(48, "Width", "min(440px, 94vw)");
        builder.AddComponentParameter(49, "IsModal", true);
        builder.AddComponentParameter(50, "ShowCloseIcon", true);
        builder.AddComponentParameter(51, "Header", _isNew ? "Neuer Tarif" : "Tarif bearbeiten");
        // VisibleChanged writes back when the dialog closes itself, e.g. via its close icon,
        // keeping _dialogVisible in sync so the next Edit reopens it.
        builder.AddComponentParameter(52, "Visible", _dialogVisible);
        builder.AddComponentParameter(53, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _dialogVisible = value));
        builder.AddAttribute(54, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(55);
            dialog.AddAttribute(56, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(57, "div");
                content.AddAttribute(58, "class", "form-grid");

                content.OpenElement(59, "div");
                content.AddAttribute(60, "class", "field");
                content.AddMarkupContent(61, "<label>Gültig ab (Stichtag)</label>\r\n                    ");
                content.OpenComponent<SfDatePicker<DateTime>>(62);
                content.AddComponentParameter(63, "Format", "dd.MM.yyyy");
                // Value, ValueChanged and ValueExpression together form a two-way binding onto the
                // working copy.
                content.AddComponentParameter(64, "Value", _edit.ValidFrom);
                content.AddComponentParameter(65, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => _edit.ValidFrom = value));
                content.AddComponentParameter(66, "ValueExpression", (Expression<Func<DateTime>>)(() => _edit.ValidFrom));
                content.CloseComponent();
                content.CloseElement();

                content.AddMarkupContent(67, "\r\n                ");
                content.OpenElement(68, "div");
                content.AddAttribute(69, "class", "form-grid two");
                content.OpenElement(70, "div");
                content.AddAttribute(71, "class", "field");
                content.AddMarkupContent(72, "<label>Arbeitspreis (€/kWh)</label>\r\n                        ");
                content.OpenComponent<SfNumericTextBox<decimal>>(73);
                content.AddComponentParameter(74, "Format", "N4");
                content.AddComponentParameter(75, "Decimals", 4);
                // Min 0 and four decimals let the input accept prices like 0.3290 but no negative
                // values.
                content.AddComponentParameter(76, "Min", 0m);
                content.AddComponentParameter(77, "ShowSpinButton", false);
                content.AddComponentParameter(78, "Placeholder", "z. B. 0,329");
                content.AddComponentParameter(79, "Value", _edit.ElectricityPrice);
                content.AddComponentParameter(80, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => _edit.ElectricityPrice = value));
                content.AddComponentParameter(81, "ValueExpression", (Expression<Func<decimal>>)(() => _edit.ElectricityPrice));
                content.CloseComponent();
                content.CloseElement();

                content.AddMarkupContent(82, "\r\n                    ");
                content.OpenElement(83, "div");
                content.AddAttribute(84, "class", "field");
                content.AddMarkupContent(85, "<label>Einspeisevergütung (€/kWh)</label>\r\n                        ");
                content.OpenComponent<SfNumericTextBox<decimal>>(86);
                content.AddComponentParameter(87, "Format", "N4");
                content.AddComponentParameter(88, "Decimals", 4);
                content.AddComponentParameter(89, "Min", 0m);
                content.AddComponentParameter(90, "ShowSpinButton", false);
                content.AddComponentParameter(91, "Placeholder", "z. B. 0,082");
                content.AddComponentParameter(92, "Value", _edit.FeedInTariff);
                content.AddComponentParameter(93, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => _edit.FeedInTariff = value));
                content.AddComponentParameter(94, "ValueExpression", (Expression<Func<decimal>>)(() => _edit.FeedInTariff));
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();

                content.AddMarkupContent(95, "\r\n                ");
                content.OpenElement(96, "div");
                content.AddAttribute(97, "class", "field");
                content.AddMarkupContent(98, "<label>Anbieter (optional)</label>\r\n                    ");
                content.OpenComponent<SfTextBox>(99);
                content.AddComponentParameter(100, "Value", _edit.ProviderName);
                content.AddComponentParameter(101, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _edit.ProviderName = value));
                content.AddComponentParameter(102, "ValueExpression", (Expression<Func<string>>)(() => _edit.ProviderName));
                content.CloseComponent();
                content.CloseElement();

                content.AddMarkupContent(103, "\r\n                ");
                content.OpenElement(104, "div");
                content.AddAttribute(105, "class", "field");
                content.AddMarkupContent(106, "<label>Notiz (optional)</label>\r\n                    ");
                content.OpenComponent<SfTextBox>(107);
                content.AddComponentParameter(108, "Value", _edit.Notes);
                content.AddComponentParameter(109, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _edit.Notes = value));
                content.AddComponentParameter(110, "ValueExpression", (Expression<Func<string>>)(() => _edit.Notes));
                content.CloseComponent();
                content.CloseElement();

                content.AddMarkupContent(111, "\r\n                ");
                content.OpenComponent<ErrorList>(112);
                content.AddComponentParameter(113, "Errors", _errors);
                content.CloseComponent();

                content.CloseElement();
            }));
            dialog.CloseComponent();

            dialog.AddMarkupContent(114, "\r\n    ");
            dialog.OpenComponent<DialogButtons>(115);
            dialog.AddAttribute(116, "ChildContent", (RenderFragment)(buttons =>
            {
                // Delete is offered only for tariffs that already exist.
                if (!_isNew)
                {
                    buttons.OpenComponent<DialogButton>(117);
                    buttons.AddComponentParameter(118, "Content", "Löschen");
                    buttons.AddComponentParameter(119, "CssClass", "e-flat");
                    // Passes the working copy; only its Id is used for deletion.
                    buttons.AddComponentParameter(120, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteAsync(_edit)));
                    buttons.CloseComponent();
                }

                buttons.OpenComponent<DialogButton>(121);
                buttons.AddComponentParameter(122, "Content", "Abbrechen");
                buttons.AddComponentParameter(123, "CssClass", "e-outline");
                // Cancel only hides the dialog; the next Edit overwrites _edit anyway.
                buttons.AddComponentParameter(124, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _dialogVisible = false));
                buttons.CloseComponent();

                buttons.AddMarkupContent(125, "\r\n        ");
                buttons.OpenComponent<DialogButton>(126);
                buttons.AddComponentParameter(127, "Content", "Speichern");
                buttons.AddComponentParameter(128, "IsPrimary", true);
                // On a failed save SaveAsync returns early, so the dialog stays open with its
                // errors.
                buttons.AddComponentParameter(129, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                buttons.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(130, "\r\n\r\n");
        builder.OpenComponent<ConfirmDialog>(131);
        // Provides _confirm for DeleteAsync; the dialog itself renders no content here.
        builder.AddComponentReferenceCapture(132, value => _confirm = (ConfirmDialog)value);
        builder.CloseComponent();
    }
}
