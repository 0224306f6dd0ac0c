/*
 * Manages the electricity meters of a two-way grid connection: it creates the first meter, edits a
 * meter's details, records a meter change through a three-step wizard and undoes the latest
 * change. Every action calls MeterService. Most actions copy the returned Errors into _errors, and
 * on success they show a notification and call LoadAsync, which refreshes _meters and _lastReading
 * so the next render shows the stored state. BuildRenderTree picks one of three views from _meters
 * (loading, create form or meter list). In every state it also renders the edit dialog, the wizard
 * dialog and a ConfirmDialog, and the two dialogs are shown or hidden by _editVisible and
 * _wizardVisible. Throughout, the code treats the last element of _meters as the current meter.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dalrerix.Core.Models;
using Dalrerix.Core.Services;
using Dalrerix.Shared.Services;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace Dalrerix.Shared.Components;

/// <summary>
/// All UI state lives in private fields. Every event callback is created with this component as its
/// receiver, so the component re-renders after each handler finishes, and that is how changes to
/// these fields reach the screen.
/// </summary>
public class MeterSettings : ComponentBase
{
    /// <summary>
    /// The framework sets these injected services after construction and before OnInitializedAsync,
    /// so they can't be used in a constructor.
    /// </summary>
    [Inject] private NotificationService Notify { get; set; } = default!;
    [Inject] private ReadingService Readings { get; set; } = default!;
    [Inject] private MeterService Meters { get; set; } = default!;

    /// <summary>
    /// Stays null until the first LoadAsync finishes. Null selects the loading view and an empty
    /// list selects the create form. The last element is treated as the current meter: it gets the
    /// "aktiv" chip, the edit dialog shows it no final-reading fields, and undo names it in the
    /// confirmation.
    /// </summary>
    private List<Meter>? _meters;
    /// <summary>
    /// The create form, the edit dialog and step 3 of the wizard all display this. OpenEdit and
    /// OpenWizard clear it so errors from one flow don't appear in another. Each service result
    /// replaces it rather than adding to it.
    /// </summary>
    private IReadOnlyList<string> _errors = [];
    /// <summary>
    /// Prefills the old meter's final values in the wizard and is summarised in step 1. It is null
    /// when there are no readings, or when none qualifies under the date filter in LoadAsync.
    /// </summary>
    private Reading? _lastReading;

    // Anlegen (noch ohne Zählerwechsel).
    private string _newName = "Zweirichtungszähler";
    /// <summary>
    /// Stays null unless the user types into the optional number field.
    /// </summary>
    private string? _newNumber;

    // Bearbeiten.
    private ConfirmDialog _confirm = null!;
    /// <summary>
    /// A detached copy of the meter being edited. The dialog's inputs write into this copy, so the
    /// listed meter stays unchanged until SaveEditAsync succeeds and reloads.
    /// </summary>
    private Meter _edit = new();
    /// <summary>
    /// Bound two-way to the edit dialog's Visible parameter, so closing the dialog with its close
    /// icon also sets this to false.
    /// </summary>
    private bool _editVisible;

    // Zählerwechsel.
    private int _step = 1;
    /// <summary>
    /// Holds every wizard input across all three steps. It lives outside the render, so values
    /// survive moving back and forth between steps.
    /// </summary>
    private ChangeModel _change = new();
    /// <summary>
    /// Bound two-way to the wizard dialog's Visible parameter, in the same way as _editVisible.
    /// </summary>
    private bool _wizardVisible;

    /// <summary>
    /// LoadAsync runs before the data is first shown. Until it completes, _meters is null and the
    /// loading text is rendered.
    /// </summary>
    protected override Task OnInitializedAsync() => LoadAsync();

    /// <summary>
    /// Fetches the meters and then all readings. With fewer than two meters every reading
    /// qualifies, so _lastReading is simply the last one returned. With two or more meters, only
    /// readings dated on or after the last meter's InstalledDate count. Example: the old meter was
    /// installed on day A and the current one on a later day B; a reading taken the day before B is
    /// skipped. As a result, a reading belonging to a replaced meter never prefills the next
    /// change.
    /// </summary>
    private async Task LoadAsync()
    {
        _meters = await Meters.GetAllAsync();
        var readings = await Readings.GetAllAsync();
        // LastOrDefault follows the order in which GetAllAsync returns readings. If no reading
        // qualifies the result is null, which leaves the wizard's old final values empty and hides
        // the step 1 summary.
        _lastReading = readings.LastOrDefault(r => _meters.Count < 2 || r.Date >= _meters[^1].InstalledDate);
    }

    /// <summary>
    /// Creates the first meter from the create form's fields. The result's errors are always
    /// copied, so they appear in the form's ErrorList. Only on success does it reload, and a
    /// non-empty _meters then switches the view to the meter list.
    /// </summary>
    private async Task CreateFirstAsync()
    {
        var result = await Meters.CreateFirstAsync(_newName, _newNumber);
        _errors = result.Errors;
        if (result.Success)
        {
            Notify.Success("Zähler angelegt.");
            await LoadAsync();
        }
    }

    /// <summary>
    /// Copies the listed fields into a fresh Meter instead of binding the list item itself. If the
    /// inputs wrote into the listed instance, a cancelled edit would still show in the list. Any
    /// Meter property not copied here keeps its default in _edit, and that default is what
    /// UpdateAsync receives.
    /// </summary>
    private void OpenEdit(Meter meter)
    {
        _edit = new Meter
        {
            Id = meter.Id,
            Name = meter.Name,
            MeterNumber = meter.MeterNumber,
            InstalledDate = meter.InstalledDate,
            InitialGridImport = meter.InitialGridImport,
            InitialGridExport = meter.InitialGridExport,
            FinalGridImport = meter.FinalGridImport,
            FinalGridExport = meter.FinalGridExport
        };
        // Clears errors left over from another flow before the dialog opens.
        _errors = [];
        _editVisible = true;
    }

    /// <summary>
    /// Sends the detached copy to UpdateAsync. On failure it returns early: the dialog stays open
    /// and its ErrorList shows _errors. On success the dialog closes, a notification appears, and
    /// LoadAsync replaces _meters so the list shows the saved values.
    /// </summary>
    private async Task SaveEditAsync()
    {
        var result = await Meters.UpdateAsync(_edit);
        _errors = result.Errors;
        if (!result.Success)
        {
            return;
        }

        _editVisible = false;
        Notify.Success("Zähler gespeichert.");
        await LoadAsync();
    }

    /// <summary>
    /// Starts a fresh ChangeModel on every open, so values from an abandoned wizard don't carry
    /// over. The old final values come from _lastReading and stay null if there is none. The
    /// default name counts the existing meters: with two meters it becomes "Zähler 3". _meters is
    /// non-null here because the wizard button is only rendered in the meter list view.
    /// </summary>
    private void OpenWizard()
    {
        var last = _lastReading;
        _change = new ChangeModel
        {
            ChangeDate = DateTime.Today,
            OldFinalImport = last?.GridImport,
            OldFinalExport = last?.GridExport,
            NewName = $"Zähler {_meters!.Count + 1}"
        };
        _errors = [];
        // The wizard always reopens at step 1, even if the previous attempt was closed on step 3.
        _step = 1;
        _wizardVisible = true;
    }

    /// <summary>
    /// Maps the form model into a MeterChange, in the order its constructor takes the values. Null
    /// old final values are passed through unchanged.
    /// </summary>
    private async Task ExecuteChangeAsync()
    {
        var change = new MeterChange(
            _change.ChangeDate,
            _change.OldFinalImport,
            _change.OldFinalExport,
            _change.NewName,
            _change.NewNumber,
            _change.NewInitialImport,
            _change.NewInitialExport);

        // On failure the wizard stays on step 3, the only step that renders the ErrorList, so the
        // user sees the errors next to the summary. On success it closes, confirms with the
        // formatted change date, and reloads _meters and _lastReading.
        var result = await Meters.ChangeAsync(change);
        _errors = result.Errors;
        if (!result.Success)
        {
            return;
        }

        _wizardVisible = false;
        Notify.Success($"Zählerwechsel zum {Format.Day(_change.ChangeDate)} gespeichert.");
        await LoadAsync();
    }

    /// <summary>
    /// Asks for confirmation, naming the last meter. If the user declines, it returns without
    /// calling the service. _meters is non-null here because the undo button is only rendered in
    /// the meter list view, and only when there are at least two meters.
    /// </summary>
    private async Task UndoAsync()
    {
        if (!await _confirm.AskAsync("Zählerwechsel rückgängig machen?",
                "Der Zähler „" + _meters![^1].Name + "“ wird entfernt.", "Rückgängig", true))
        {
            return;
        }

        // Unlike the other actions, a failure here is not written to _errors. It is shown as a
        // single notification with the messages joined by spaces, so two errors "A" and "B" become
        // "A B".
        var result = await Meters.UndoLatestChangeAsync();
        if (result.Success)
        {
            Notify.Success("Zählerwechsel rückgängig gemacht.");
            await LoadAsync();
        }
        else
        {
            Notify.Error(string.Join(" ", result.Errors));
        }
    }

    /// <summary>
    /// The sequence numbers are fixed constants, one per call site, not counters. The renderer's
    /// diff uses them to match frames between renders, so each must stay unique within this method.
    /// The numbers inside the meter loop repeat for every item, which the diff handles by position
    /// within the loop. The tab pane holds one of three states, followed by the edit dialog, the
    /// wizard dialog and the confirm dialog, which are present in every state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tab-pane stack");
        // Null means LoadAsync hasn't completed yet.
        if (_meters == null)
        {
            builder.AddMarkupContent(2, "<div class=\"loading\">Daten werden geladen …</div>");
        }
        else if (_meters.Count == 0)
        {
            // No meters yet: this shows the create form, bound to _newName and _newNumber.
            builder.OpenElement(3, "section");
            builder.AddAttribute(4, "class", "card form-card");
            builder.AddMarkupContent(5, "<h2 class=\"section-label\">Stromzähler anlegen</h2>\n");
            builder.AddMarkupContent(6, "<p class=\"muted\">Der Zweirichtungszähler liefert Netzbezug (1.8.0) und Einspeisung (2.8.0). Bei einem späteren Tausch erfasst du hier einen Zählerwechsel – die Statistik läuft dann nahtlos weiter.</p>\n");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "form-grid two");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "field");
            builder.AddMarkupContent(11, "<label>Bezeichnung</label>");
            builder.OpenComponent<SfTextBox>(12);
            builder.AddComponentParameter(13, "Value", _newName);
            // ValueChanged writes the typed text back into the field. Because the receiver is this
            // component, it re-renders after each change. ValueExpression points the input at the
            // same field for its form integration.
            builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _newName = value));
            builder.AddComponentParameter(15, "ValueExpression", (Expression<Func<string>>)(() => _newName));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(16, "\n");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "field");
            builder.AddMarkupContent(19, "<label>Zählernummer (optional)</label>");
            builder.OpenComponent<SfTextBox>(20);
            builder.AddComponentParameter(21, "Value", _newNumber);
            builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _newNumber = value));
            // The expression type is string? to match the nullable _newNumber.
            builder.AddComponentParameter(23, "ValueExpression", (Expression<Func<string?>>)(() => _newNumber));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(24, "\n");
            builder.OpenComponent<ErrorList>(25);
            builder.AddComponentParameter(26, "Errors", _errors);
            builder.CloseComponent();
            builder.AddMarkupContent(27, "\n");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "form-actions");
            builder.OpenComponent<SfButton>(30);
            builder.AddComponentParameter(31, "CssClass", "e-primary");
            // The click handler awaits CreateFirstAsync, and the component renders again once the
            // task completes.
            builder.AddComponentParameter(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateFirstAsync));
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(34, "Zähler anlegen")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // Meter list view: a toolbar with actions, followed by one link per meter.
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "toolbar");
            builder.AddMarkupContent(37, "<p>Jeder Zähler gilt ab seinem Einbaudatum. Ablesungen werden über das Datum automatisch dem richtigen Zähler zugeordnet.</p>\n");
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "page-actions");
            // Undo is offered only when there is more than one meter, i.e. at least one recorded
            // change. A single first meter cannot be undone from here.
            if (_meters.Count > 1)
            {
                builder.OpenComponent<SfButton>(40);
                builder.AddComponentParameter(41, "CssClass", "e-outline");
                builder.AddComponentParameter(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UndoAsync));
                builder.AddAttribute(43, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(44, "Letzten Wechsel rückgängig")));
                builder.CloseComponent();
            }
            // The change wizard button is always available once a meter exists. It opens the
            // wizard through OpenWizard, which prefills it.
            builder.OpenComponent<SfButton>(45);
            builder.AddComponentParameter(46, "CssClass", "e-primary btn-with-icon");
            builder.AddComponentParameter(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenWizard));
            builder.AddAttribute(48, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<Icon>(49);
                content.AddComponentParameter(50, "Name", "meter");
                content.AddComponentParameter(51, "Size", 20);
                content.CloseComponent();
                content.AddMarkupContent(52, "Zählerwechsel erfassen");
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "list");
            // Lists the meters from last to first, so the current meter appears at the top.
            foreach (var m in _meters.AsEnumerable().Reverse())
            {
                // The active flag compares Ids with the last element; it doesn't look at dates.
                var isActive = m.Id == _meters[^1].Id;
                builder.OpenElement(55, "a");
                builder.AddAttribute(56, "class", "list-item");
                // An empty href combined with preventDefault on click stops the browser from
                // navigating, so the click only opens the edit dialog.
                builder.AddAttribute(57, "href", "");
                // The lambda captures the loop variable m. C# gives every foreach iteration its
                // own variable, so each link opens its own meter.
                builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(m)));
                builder.AddEventPreventDefaultAttribute(59, "onclick", true);
                builder.OpenElement(60, "span");
                builder.AddAttribute(61, "class", "list-title");
                builder.AddContent(62, m.Name);
                if (isActive)
                {
                    builder.AddMarkupContent(63, "<span class=\"chip success\">aktiv</span>");
                }
                builder.CloseElement();
                builder.AddMarkupContent(64, "\n");
                builder.OpenElement(65, "span");
                builder.AddAttribute(66, "class", "list-meta");
                builder.AddMarkupContent(67, "\ngültig ab ");
                builder.AddContent(68, Format.Day(m.InstalledDate));
                // A missing number adds nothing; otherwise it appends a separator and the number,
                // e.g. " · Nr. 123".
                builder.AddContent(69, m.MeterNumber == null ? "" : " · Nr. " + m.MeterNumber);
                builder.AddMarkupContent(70, "\n· Anfangsstand ");
                builder.AddContent(71, Format.Number(m.InitialGridImport, 0));
                builder.AddContent(72, " / ");
                builder.AddContent(73, Format.Number(m.InitialGridExport, 0));
                builder.AddMarkupContent(74, " kWh\n");
                // Only replaced meters have a final reading, so the active meter shows none. If
                // either final value is set, both are formatted. If both are null, the text says
                // the last reading applies.
                if (!isActive)
                {
                    builder.OpenElement(75, "span");
                    builder.AddMarkupContent(76, " · Ausbaustand ");
                    builder.AddContent(77, m.FinalGridImport.HasValue || m.FinalGridExport.HasValue
                        ? Format.Number(m.FinalGridImport, 0) + " / " + Format.Number(m.FinalGridExport, 0) + " kWh"
                        : "lt. letzter Ablesung");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(78, "\n");
                builder.OpenElement(79, "span");
                builder.AddAttribute(80, "class", "list-amount");
                builder.OpenComponent<Icon>(81);
                builder.AddComponentParameter(82, "Name", "chevron-right");
                builder.AddComponentParameter(83, "Size", 18);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(84, "\n\n");

        // The dialog is always in the tree and Visible decides whether it shows. VisibleChanged
        // keeps _editVisible in sync when the dialog closes itself.
        builder.OpenComponent<SfDialog>(85);
        builder.AddComponentParameter(86, "Width", "min(480px, 94vw)");
        builder.AddComponentParameter(87, "IsModal", true);
        builder.AddComponentParameter(88, "ShowCloseIcon", true);
        builder.AddComponentParameter(89, "Header", "Zähler bearbeiten");
        builder.AddComponentParameter(90, "Visible", _editVisible);
        builder.AddComponentParameter(91, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _editVisible = value));
        builder.AddAttribute(92, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(93);
            dialog.AddAttribute(94, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(95, "div");
                content.AddAttribute(96, "class", "form-grid");
                content.OpenElement(97, "div");
                content.AddAttribute(98, "class", "form-grid two");
                content.OpenElement(99, "div");
                content.AddAttribute(100, "class", "field");
                content.AddMarkupContent(101, "<label>Bezeichnung</label>");
                content.OpenComponent<SfTextBox>(102);
                content.AddComponentParameter(103, "Value", _edit.Name);
                content.AddComponentParameter(104, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _edit.Name = value));
                content.AddComponentParameter(105, "ValueExpression", (Expression<Func<string>>)(() => _edit.Name));
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(106, "\n");
                content.OpenElement(107, "div");
                content.AddAttribute(108, "class", "field");
                content.AddMarkupContent(109, "<label>Zählernummer</label>");
                content.OpenComponent<SfTextBox>(110);
                content.AddComponentParameter(111, "Value", _edit.MeterNumber);
                content.AddComponentParameter(112, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _edit.MeterNumber = value));
                content.AddComponentParameter(113, "ValueExpression", (Expression<Func<string?>>)(() => _edit.MeterNumber));
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(114, "\n");
                content.OpenElement(115, "div");
                content.AddAttribute(116, "class", "form-grid two");
                content.OpenElement(117, "div");
                content.AddAttribute(118, "class", "field");
                content.AddMarkupContent(119, "<label>Anfangsstand Bezug</label>\n");
                // A non-nullable decimal, so clearing this field can't store null. Min 0 rejects
                // negative meter readings in the input.
                content.OpenComponent<SfNumericTextBox<decimal>>(120);
                content.AddComponentParameter(121, "Format", "N2");
                content.AddComponentParameter(122, "Decimals", 2);
                content.AddComponentParameter(123, "Min", 0m);
                content.AddComponentParameter(124, "ShowSpinButton", false);
                content.AddComponentParameter(125, "Value", _edit.InitialGridImport);
                content.AddComponentParameter(126, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => _edit.InitialGridImport = value));
                content.AddComponentParameter(127, "ValueExpression", (Expression<Func<decimal>>)(() => _edit.InitialGridImport));
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(128, "\n");
                content.OpenElement(129, "div");
                content.AddAttribute(130, "class", "field");
                content.AddMarkupContent(131, "<label>Anfangsstand Einspeisung</label>\n");
                content.OpenComponent<SfNumericTextBox<decimal>>(132);
                content.AddComponentParameter(133, "Format", "N2");
                content.AddComponentParameter(134, "Decimals", 2);
                content.AddComponentParameter(135, "Min", 0m);
                content.AddComponentParameter(136, "ShowSpinButton", false);
                content.AddComponentParameter(137, "Value", _edit.InitialGridExport);
                content.AddComponentParameter(138, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => _edit.InitialGridExport = value));
                content.AddComponentParameter(139, "ValueExpression", (Expression<Func<decimal>>)(() => _edit.InitialGridExport));
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();
                // The final-reading fields appear for every meter except the last one in _meters,
                // because only replaced meters have a final reading.
                if (_edit.Id != _meters?.LastOrDefault()?.Id)
                {
                    content.OpenElement(140, "div");
                    content.AddAttribute(141, "class", "form-grid two");
                    content.OpenElement(142, "div");
                    content.AddAttribute(143, "class", "field");
                    content.AddMarkupContent(144, "<label>Ausbaustand Bezug</label>\n");
                    // A nullable decimal, so an emptied field stores null. The help text below
                    // says the meter's last reading then applies.
                    content.OpenComponent<SfNumericTextBox<decimal?>>(145);
                    content.AddComponentParameter(146, "Format", "N2");
                    content.AddComponentParameter(147, "Decimals", 2);
                    content.AddComponentParameter(148, "Min", 0m);
                    content.AddComponentParameter(149, "ShowSpinButton", false);
                    content.AddComponentParameter(150, "Placeholder", "letzte Ablesung");
                    content.AddComponentParameter(151, "Value", _edit.FinalGridImport);
                    content.AddComponentParameter(152, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => _edit.FinalGridImport = value));
                    content.AddComponentParameter(153, "ValueExpression", (Expression<Func<decimal?>>)(() => _edit.FinalGridImport));
                    content.CloseComponent();
                    content.CloseElement();
                    content.AddMarkupContent(154, "\n");
                    content.OpenElement(155, "div");
                    content.AddAttribute(156, "class", "field");
                    content.AddMarkupContent(157, "<label>Ausbaustand Einspeisung</label>\n");
                    content.OpenComponent<SfNumericTextBox<decimal?>>(158);
                    content.AddComponentParameter(159, "Format", "N2");
                    content.AddComponentParameter(160, "Decimals", 2);
                    content.AddComponentParameter(161, "Min", 0m);
                    content.AddComponentParameter(162, "ShowSpinButton", false);
                    content.AddComponentParameter(163, "Placeholder", "letzte Ablesung");
                    content.AddComponentParameter(164, "Value", _edit.FinalGridExport);
                    content.AddComponentParameter(165, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => _edit.FinalGridExport = value));
                    content.AddComponentParameter(166, "ValueExpression", (Expression<Func<decimal?>>)(() => _edit.FinalGridExport));
                    content.CloseComponent();
                    content.CloseElement();
                    content.CloseElement();
                    content.AddMarkupContent(167, "\n");
                    content.AddMarkupContent(168, "<span class=\"help muted small\">Leer lassen, wenn unbekannt – dann gilt die letzte Ablesung dieses Zählers.</span>");
                }
                content.OpenComponent<ErrorList>(169);
                content.AddComponentParameter(170, "Errors", _errors);
                content.CloseComponent();
                content.CloseElement();
            }));
            dialog.CloseComponent();
            dialog.AddMarkupContent(171, "\n");
            dialog.OpenComponent<DialogButtons>(172);
            dialog.AddAttribute(173, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<DialogButton>(174);
                buttons.AddComponentParameter(175, "Content", "Abbrechen");
                buttons.AddComponentParameter(176, "CssClass", "e-outline");
                // Cancel only hides the dialog. _edit keeps the typed values, but the next
                // OpenEdit replaces the whole object.
                buttons.AddComponentParameter(177, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _editVisible = false));
                buttons.CloseComponent();
                buttons.AddMarkupContent(178, "\n");
                buttons.OpenComponent<DialogButton>(179);
                buttons.AddComponentParameter(180, "Content", "Speichern");
                buttons.AddComponentParameter(181, "IsPrimary", true);
                // Save keeps the dialog open on failure and closes it only when SaveEditAsync
                // succeeds.
                buttons.AddComponentParameter(182, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEditAsync));
                buttons.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(183, "\n\n");

        // Wizard dialog. It follows the same Visible and VisibleChanged pattern, bound to
        // _wizardVisible.
        builder.OpenComponent<SfDialog>(184);
        builder.AddComponentParameter(185, "Width", "min(520px, 94vw)");
        builder.AddComponentParameter(186, "IsModal", true);
        builder.AddComponentParameter(187, "ShowCloseIcon", true);
        builder.AddComponentParameter(188, "Header", "Zählerwechsel");
        builder.AddComponentParameter(189, "Visible", _wizardVisible);
        builder.AddComponentParameter(190, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _wizardVisible = value));
        builder.AddAttribute(191, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(192);
            dialog.AddAttribute(193, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(194, "div");
                content.AddAttribute(195, "class", "eyebrow spaced-below");
                // Progress label, e.g. "Schritt 2 von 3" while _step is 2.
                content.AddContent(196, "Schritt ");
                content.AddContent(197, _step);
                content.AddContent(198, " von 3");
                content.CloseElement();
                // Step 1 covers the old meter: its name, a summary of the last reading, the change
                // date and the old final values.
                if (_step == 1)
                {
                    content.OpenElement(199, "div");
                    content.AddAttribute(200, "class", "form-grid");
                    content.OpenElement(201, "p");
                    content.AddAttribute(202, "class", "muted");
                    content.AddMarkupContent(203, "Alter Zähler: ");
                    content.OpenElement(204, "strong");
                    content.AddContent(205, _meters?.LastOrDefault()?.Name);
                    content.CloseElement();
                    // The summary appears only when LoadAsync found a qualifying reading. The
                    // pattern match also binds it to a local variable.
                    if (_lastReading is { } last)
                    {
                        content.OpenElement(206, "span");
                        content.AddMarkupContent(207, "– letzte Ablesung am ");
                        content.AddContent(208, Format.Day(last.Date));
                        content.AddContent(209, ": Bezug ");
                        content.AddContent(210, Format.Kwh(last.GridImport, 0));
                        content.AddContent(211, ", Einspeisung ");
                        content.AddContent(212, Format.Kwh(last.GridExport, 0));
                        content.AddContent(213, ".");
                        content.CloseElement();
                    }
                    content.CloseElement();
                    content.AddMarkupContent(214, "\n");
                    content.OpenElement(215, "div");
                    content.AddAttribute(216, "class", "field");
                    content.AddMarkupContent(217, "<label>Wechseldatum</label>\n");
                    content.OpenComponent<SfDatePicker<DateTime>>(218);
                    content.AddComponentParameter(219, "Format", "dd.MM.yyyy");
                    // Max stops the date picker from offering a future change date.
                    content.AddComponentParameter(220, "Max", DateTime.Today);
                    content.AddComponentParameter(221, "Value", _change.ChangeDate);
                    content.AddComponentParameter(222, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => _change.ChangeDate = value));
                    content.AddComponentParameter(223, "ValueExpression", (Expression<Func<DateTime>>)(() => _change.ChangeDate));
                    content.CloseComponent();
                    content.CloseElement();
                    content.AddMarkupContent(224, "\n");
                    content.OpenElement(225, "div");
                    content.AddAttribute(226, "class", "form-grid two");
                    content.OpenElement(227, "div");
                    content.AddAttribute(228, "class", "field");
                    content.AddMarkupContent(229, "<label>Ausbaustand Bezug (1.8.0)</label>\n");
                    // OpenWizard prefills this from _lastReading. Clearing the field sets null.
                    content.OpenComponent<SfNumericTextBox<decimal?>>(230);
                    content.AddComponentParameter(231, "Format", "N2");
                    content.AddComponentParameter(232, "Decimals", 2);
                    content.AddComponentParameter(233, "Min", 0m);
                    content.AddComponentParameter(234, "ShowSpinButton", false);
                    content.AddComponentParameter(235, "Value", _change.OldFinalImport);
                    content.AddComponentParameter(236, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => _change.OldFinalImport = value));
                    content.AddComponentParameter(237, "ValueExpression", (Expression<Func<decimal?>>)(() => _change.OldFinalImport));
                    content.CloseComponent();
                    content.CloseElement();
                    content.AddMarkupContent(238, "\n");
                    content.OpenElement(239, "div");
                    content.AddAttribute(240, "class", "field");
                    content.AddMarkupContent(241, "<label>Ausbaustand Einspeisung (2.8.0)</label>\n");
                    content.OpenComponent<SfNumericTextBox<decimal?>>(242);
                    content.AddComponentParameter(243, "Format", "N2");
                    content.AddComponentParameter(244, "Decimals", 2);
                    content.AddComponentParameter(245, "Min", 0m);
                    content.AddComponentParameter(246, "ShowSpinButton", false);
                    content.AddComponentParameter(247, "Value", _change.OldFinalExport);
                    content.AddComponentParameter(248, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => _change.OldFinalExport = value));
                    content.AddComponentParameter(249, "ValueExpression", (Expression<Func<decimal?>>)(() => _change.OldFinalExport));
                    content.CloseComponent();
                    content.CloseElement();
                    content.CloseElement();
                    content.AddMarkupContent(250, "\n");
                    content.AddMarkupContent(251, "<span class=\"help muted small\">Stände laut Ausbauprotokoll des Netzbetreibers. Unbekannt? Feld leeren – dann gilt die letzte Ablesung.</span>");
                    content.CloseElement();
                }
                else if (_step == 2)
                {
                    // Step 2 covers the new meter's name, number and initial readings. They are
                    // written into _change and kept when the user steps back.
                    content.OpenElement(252, "div");
                    content.AddAttribute(253, "class", "form-grid");
                    content.OpenElement(254, "div");
                    content.AddAttribute(255, "class", "form-grid two");
                    content.OpenElement(256, "div");
                    content.AddAttribute(257, "class", "field");
                    content.AddMarkupContent(258, "<label>Bezeichnung</label>");
                    content.OpenComponent<SfTextBox>(259);
                    content.AddComponentParameter(260, "Value", _change.NewName);
                    content.AddComponentParameter(261, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _change.NewName = value));
                    content.AddComponentParameter(262, "ValueExpression", (Expression<Func<string>>)(() => _change.NewName));
                    content.CloseComponent();
                    content.CloseElement();
                    content.AddMarkupContent(263, "\n");
                    content.OpenElement(264, "div");
                    content.AddAttribute(265, "class", "field");
                    content.AddMarkupContent(266, "<label>Zählernummer (optional)</label>");
                    content.OpenComponent<SfTextBox>(267);
                    content.AddComponentParameter(268, "Value", _change.NewNumber);
                    content.AddComponentParameter(269, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _change.NewNumber = value));
                    content.AddComponentParameter(270, "ValueExpression", (Expression<Func<string?>>)(() => _change.NewNumber));
                    content.CloseComponent();
                    content.CloseElement();
                    content.CloseElement();
                    content.AddMarkupContent(271, "\n");
                    content.OpenElement(272, "div");
                    content.AddAttribute(273, "class", "form-grid two");
                    content.OpenElement(274, "div");
                    content.AddAttribute(275, "class", "field");
                    content.AddMarkupContent(276, "<label>Anfangsstand Bezug</label>\n");
                    content.OpenComponent<SfNumericTextBox<decimal>>(277);
                    content.AddComponentParameter(278, "Format", "N2");
                    content.AddComponentParameter(279, "Decimals", 2);
                    content.AddComponentParameter(280, "Min", 0m);
                    content.AddComponentParameter(281, "ShowSpinButton", false);
                    // The initial readings are non-nullable and start at 0 because OpenWizard
                    // doesn't set them.
                    content.AddComponentParameter(282, "Value", _change.NewInitialImport);
                    content.AddComponentParameter(283, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => _change.NewInitialImport = value));
                    content.AddComponentParameter(284, "ValueExpression", (Expression<Func<decimal>>)(() => _change.NewInitialImport));
                    content.CloseComponent();
                    content.CloseElement();
                    content.AddMarkupContent(285, "\n");
                    content.OpenElement(286, "div");
                    content.AddAttribute(287, "class", "field");
                    content.AddMarkupContent(288, "<label>Anfangsstand Einspeisung</label>\n");
                    content.OpenComponent<SfNumericTextBox<decimal>>(289);
                    content.AddComponentParameter(290, "Format", "N2");
                    content.AddComponentParameter(291, "Decimals", 2);
                    content.AddComponentParameter(292, "Min", 0m);
                    content.AddComponentParameter(293, "ShowSpinButton", false);
                    content.AddComponentParameter(294, "Value", _change.NewInitialExport);
                    content.AddComponentParameter(295, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => _change.NewInitialExport = value));
                    content.AddComponentParameter(296, "ValueExpression", (Expression<Func<decimal>>)(() => _change.NewInitialExport));
                    content.CloseComponent();
                    content.CloseElement();
                    content.CloseElement();
                    content.AddMarkupContent(297, "\n");
                    content.AddMarkupContent(298, "<span class=\"help muted small\">Stand des neuen Zählers beim Einbau – meist 0 oder wenige kWh.</span>");
                    content.CloseElement();
                }
                else
                {
                    // Step 3 summarises _change before saving. The ErrorList sits here because
                    // saving happens from this step.
                    content.OpenElement(299, "div");
                    content.AddAttribute(300, "class", "form-grid");
                    content.OpenElement(301, "div");
                    content.AddAttribute(302, "class", "reference");
                    content.AddMarkupContent(303, "<span class=\"field-label\">Bitte prüfen</span>\n");
                    content.AddMarkupContent(304, "<span>Wechseldatum</span>");
                    content.OpenElement(305, "strong");
                    content.AddContent(306, Format.Day(_change.ChangeDate));
                    content.CloseElement();
                    content.AddMarkupContent(307, "\n");
                    content.AddMarkupContent(308, "<span>Ausbaustand alt</span>");
                    content.OpenElement(309, "strong");
                    // Format.Kwh receives the nullable old final values as they are, including
                    // null when the fields were cleared.
                    content.AddContent(310, Format.Kwh(_change.OldFinalImport, 0));
                    content.AddContent(311, " / ");
                    content.AddContent(312, Format.Kwh(_change.OldFinalExport, 0));
                    content.CloseElement();
                    content.AddMarkupContent(313, "\n");
                    content.AddMarkupContent(314, "<span>Neuer Zähler</span>");
                    content.OpenElement(315, "strong");
                    content.AddContent(316, _change.NewName);
                    content.CloseElement();
                    content.AddMarkupContent(317, "\n");
                    content.AddMarkupContent(318, "<span>Anfangsstand neu</span>");
                    content.OpenElement(319, "strong");
                    content.AddContent(320, Format.Kwh(_change.NewInitialImport, 0));
                    content.AddContent(321, " / ");
                    content.AddContent(322, Format.Kwh(_change.NewInitialExport, 0));
                    content.CloseElement();
                    content.CloseElement();
                    content.AddMarkupContent(323, "\n");
                    content.OpenElement(324, "p");
                    content.AddAttribute(325, "class", "muted");
                    content.AddContent(326, "Ablesungen ab dem ");
                    content.AddContent(327, Format.Day(_change.ChangeDate));
                    content.AddMarkupContent(328, " gehören zum neuen Zähler. Bezug und Einspeisung laufen über den Wechsel hinweg nahtlos weiter.");
                    content.CloseElement();
                    content.AddMarkupContent(329, "\n");
                    content.OpenComponent<ErrorList>(330);
                    content.AddComponentParameter(331, "Errors", _errors);
                    content.CloseComponent();
                    content.CloseElement();
                }
            }));
            dialog.CloseComponent();
            dialog.AddMarkupContent(332, "\n");
            dialog.OpenComponent<DialogButtons>(333);
            dialog.AddAttribute(334, "ChildContent", (RenderFragment)(buttons =>
            {
                // Zurück is shown on steps 2 and 3.
                if (_step > 1)
                {
                    buttons.OpenComponent<DialogButton>(335);
                    buttons.AddComponentParameter(336, "Content", "Zurück");
                    buttons.AddComponentParameter(337, "CssClass", "e-outline");
                    buttons.AddComponentParameter(338, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _step--));
                    buttons.CloseComponent();
                }
                // Weiter advances without this component checking the inputs. Problems only
                // surface from ChangeAsync when the user saves on step 3.
                if (_step < 3)
                {
                    buttons.OpenComponent<DialogButton>(339);
                    buttons.AddComponentParameter(340, "Content", "Weiter");
                    buttons.AddComponentParameter(341, "IsPrimary", true);
                    // _step can't exceed 3 because Weiter isn't rendered on step 3; the save
                    // button replaces it.
                    buttons.AddComponentParameter(342, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _step++));
                    buttons.CloseComponent();
                }
                else
                {
                    buttons.OpenComponent<DialogButton>(343);
                    buttons.AddComponentParameter(344, "Content", "Zählerwechsel speichern");
                    buttons.AddComponentParameter(345, "IsPrimary", true);
                    buttons.AddComponentParameter(346, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExecuteChangeAsync));
                    buttons.CloseComponent();
                }
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(347, "\n\n");

        // Rendered in every state so the reference capture can set _confirm for UndoAsync.
        builder.OpenComponent<ConfirmDialog>(348);
        builder.AddComponentReferenceCapture(349, value => _confirm = (ConfirmDialog)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Mutable form model for the wizard, bound field by field; ExecuteChangeAsync converts it into
    /// a MeterChange. The old final values are nullable so that empty means unknown, while the new
    /// initial values are plain decimals that start at 0.
    /// </summary>
    private sealed class ChangeModel
    {
        /// <summary>
        /// OpenWizard sets this to today; without that it would stay at default(DateTime).
        /// </summary>
        public DateTime ChangeDate { get; set; }
        public decimal? OldFinalImport { get; set; }
        public decimal? OldFinalExport { get; set; }
        /// <summary>
        /// Initialised to an empty string so the non-nullable text box binding never sees null.
        /// OpenWizard replaces it with the counted default name.
        /// </summary>
        public string NewName { get; set; } = "";
        public string? NewNumber { get; set; }
        public decimal NewInitialImport { get; set; }
        public decimal NewInitialExport { get; set; }
    }
}
