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

    private List<Tariff>? _tariffs;
    private Tariff? _current;
    private Tariff _edit = new();
    private IReadOnlyList<string> _errors = Array.Empty<string>();
    private bool _dialogVisible;
    private bool _isNew;

    private ConfirmDialog? _confirm;

    protected override Task OnInitializedAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        var all = await Tariffs.GetAllAsync();
        _current = PvCalculator.TariffAt(all, DateTime.Today);
        _tariffs = all.OrderByDescending(t => t.ValidFrom).ToList();
    }

    private void Edit(Tariff? tariff)
    {
        _isNew = tariff is null;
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
        _errors = Array.Empty<string>();
        _dialogVisible = true;
    }

    private async Task SaveAsync()
    {
        var result = await Tariffs.SaveAsync(_edit);
        _errors = result.Errors;
        if (!result.Success)
            return;

        _dialogVisible = false;
        Notify.Success($"Tarif ab {Format.Day(_edit.ValidFrom)} gespeichert.");
        await LoadAsync();
    }

    private async Task DeleteAsync(Tariff tariff)
    {
        _dialogVisible = false;
        var confirmed = await _confirm!.AskAsync(
            "Tarif löschen?",
            $"Der Tarif ab {Format.Day(tariff.ValidFrom)} wird gelöscht. Alle Auswertungen werden neu berechnet.",
            "Löschen", true);
        if (!confirmed)
            return;

        await Tariffs.DeleteAsync(tariff.Id);
        await LoadAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // markup: tab pane with history + add button + editor dialog
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "tab-pane stack");

        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "toolbar");
        __builder.AddMarkupContent(4, "<p>Arbeitspreis (brutto, ohne Grundpreis) und Einspeisevergütung gelten ab " +
            "dem Stichtag. Liegt ein Wechsel mitten in einem Ablesezeitraum, wird tagesgenau anteilig gerechnet.</p>\r\n        ");
        __builder.OpenComponent<SfButton>(5);
        __builder.AddComponentParameter(6, "CssClass", "e-primary btn-with-icon");
        __builder.AddComponentParameter(7, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Edit(null)));
        __builder.AddAttribute(8, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<Icon>(9);
            __builder2.AddComponentParameter(10, "Name", "plus");
            __builder2.AddComponentParameter(11, "Size", 20);
            __builder2.CloseComponent();
            __builder2.AddContent(12, "Neuer Tarif");
        }));
        __builder.CloseComponent();
        __builder.CloseElement();

        if (_tariffs is { Count: 0 })
        {
            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "notice warning");
            __builder.OpenComponent<Icon>(15);
            __builder.AddComponentParameter(16, "Name", "warning");
            __builder.AddComponentParameter(17, "Size", 20);
            __builder.CloseComponent();
            __builder.AddMarkupContent(18, "<span>Noch kein Tarif hinterlegt – ohne Tarif werden Ersparnis und Vergütung mit 0 € gerechnet.</span>");
            __builder.CloseElement();
        }
        else if (_tariffs is not null)
        {
            __builder.OpenElement(19, "div");
            __builder.AddAttribute(20, "class", "list");

            foreach (var tariff in _tariffs)
            {
                __builder.OpenElement(21, "a");
                __builder.AddAttribute(22, "class", "list-item");
                __builder.AddAttribute(23, "href", "");
                __builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Edit(tariff)));
                __builder.AddEventPreventDefaultAttribute(25, "onclick", true);

                __builder.OpenElement(26, "span");
                __builder.AddAttribute(27, "class", "list-title");
                __builder.AddMarkupContent(28, "\r\n                        ab ");
                __builder.AddContent(29, Format.Day(tariff.ValidFrom));
                if (tariff.Id == _current?.Id)
                {
                    __builder.AddMarkupContent(30, "<span class=\"chip success\">aktuell</span>");
                }
                __builder.CloseElement();

                __builder.AddMarkupContent(31, "\r\n                    ");
                __builder.OpenElement(32, "span");
                __builder.AddAttribute(33, "class", "list-meta");
                __builder.OpenElement(34, "span");
                __builder.AddAttribute(35, "class", "nowrap");
                __builder.AddMarkupContent(36, "Vergütung ");
                __builder.AddContent(37, Format.Rate(tariff.FeedInTariff));
                __builder.CloseElement();
                __builder.AddContent(38, tariff.ProviderName is null ? "" : $" · {tariff.ProviderName}");
                __builder.CloseElement();

                __builder.AddMarkupContent(39, "\r\n                    ");
                __builder.OpenElement(40, "span");
                __builder.AddAttribute(41, "class", "list-amount");
                __builder.AddContent(42, Format.Rate(tariff.ElectricityPrice));
                __builder.OpenComponent<Icon>(43);
                __builder.AddComponentParameter(44, "Name", "chevron-right");
                __builder.AddComponentParameter(45, "Size", 18);
                __builder.CloseComponent();
                __builder.CloseElement();

                __builder.CloseElement();
            }

            __builder.CloseElement();
        }

        __builder.CloseElement(); // tab-pane

        __builder.AddMarkupContent(46, "\r\n\r\n");
        // editor dialog
        __builder.OpenComponent<SfDialog>(47);
        __builder.AddComponentParameter(48, "Width", "min(440px, 94vw)");
        __builder.AddComponentParameter(49, "IsModal", true);
        __builder.AddComponentParameter(50, "ShowCloseIcon", true);
        __builder.AddComponentParameter(51, "Header", _isNew ? "Neuer Tarif" : "Tarif bearbeiten");
        __builder.AddComponentParameter(52, "Visible", _dialogVisible);
        __builder.AddComponentParameter(53, "VisibleChanged", EventCallback.Factory.Create<bool>(this, __value => _dialogVisible = __value));
        __builder.AddAttribute(54, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<DialogTemplates>(55);
            __builder2.AddAttribute(56, "Content", (RenderFragment)(__builder3 =>
            {
                __builder3.OpenElement(57, "div");
                __builder3.AddAttribute(58, "class", "form-grid");

                __builder3.OpenElement(59, "div");
                __builder3.AddAttribute(60, "class", "field");
                __builder3.AddMarkupContent(61, "<label>Gültig ab (Stichtag)</label>\r\n                    ");
                __builder3.OpenComponent<SfDatePicker<DateTime>>(62);
                __builder3.AddComponentParameter(63, "Format", "dd.MM.yyyy");
                __builder3.AddComponentParameter(64, "Value", _edit.ValidFrom);
                __builder3.AddComponentParameter(65, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, __value => _edit.ValidFrom = __value));
                __builder3.AddComponentParameter(66, "ValueExpression", (System.Linq.Expressions.Expression<Func<DateTime>>)(() => _edit.ValidFrom));
                __builder3.CloseComponent();
                __builder3.CloseElement();

                __builder3.AddMarkupContent(67, "\r\n                ");
                __builder3.OpenElement(68, "div");
                __builder3.AddAttribute(69, "class", "form-grid two");
                __builder3.OpenElement(70, "div");
                __builder3.AddAttribute(71, "class", "field");
                __builder3.AddMarkupContent(72, "<label>Arbeitspreis (€/kWh)</label>\r\n                        ");
                __builder3.OpenComponent<SfNumericTextBox<decimal>>(73);
                __builder3.AddComponentParameter(74, "Format", "N4");
                __builder3.AddComponentParameter(75, "Decimals", 4);
                __builder3.AddComponentParameter(76, "Min", 0m);
                __builder3.AddComponentParameter(77, "ShowSpinButton", false);
                __builder3.AddComponentParameter(78, "Placeholder", "z. B. 0,329");
                __builder3.AddComponentParameter(79, "Value", _edit.ElectricityPrice);
                __builder3.AddComponentParameter(80, "ValueChanged", EventCallback.Factory.Create<decimal>(this, __value => _edit.ElectricityPrice = __value));
                __builder3.AddComponentParameter(81, "ValueExpression", (System.Linq.Expressions.Expression<Func<decimal>>)(() => _edit.ElectricityPrice));
                __builder3.CloseComponent();
                __builder3.CloseElement();

                __builder3.AddMarkupContent(82, "\r\n                    ");
                __builder3.OpenElement(83, "div");
                __builder3.AddAttribute(84, "class", "field");
                __builder3.AddMarkupContent(85, "<label>Einspeisevergütung (€/kWh)</label>\r\n                        ");
                __builder3.OpenComponent<SfNumericTextBox<decimal>>(86);
                __builder3.AddComponentParameter(87, "Format", "N4");
                __builder3.AddComponentParameter(88, "Decimals", 4);
                __builder3.AddComponentParameter(89, "Min", 0m);
                __builder3.AddComponentParameter(90, "ShowSpinButton", false);
                __builder3.AddComponentParameter(91, "Placeholder", "z. B. 0,082");
                __builder3.AddComponentParameter(92, "Value", _edit.FeedInTariff);
                __builder3.AddComponentParameter(93, "ValueChanged", EventCallback.Factory.Create<decimal>(this, __value => _edit.FeedInTariff = __value));
                __builder3.AddComponentParameter(94, "ValueExpression", (System.Linq.Expressions.Expression<Func<decimal>>)(() => _edit.FeedInTariff));
                __builder3.CloseComponent();
                __builder3.CloseElement();
                __builder3.CloseElement();

                __builder3.AddMarkupContent(95, "\r\n                ");
                __builder3.OpenElement(96, "div");
                __builder3.AddAttribute(97, "class", "field");
                __builder3.AddMarkupContent(98, "<label>Anbieter (optional)</label>\r\n                    ");
                __builder3.OpenComponent<SfTextBox>(99);
                __builder3.AddComponentParameter(100, "Value", _edit.ProviderName);
                __builder3.AddComponentParameter(101, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => _edit.ProviderName = __value));
                __builder3.AddComponentParameter(102, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => _edit.ProviderName));
                __builder3.CloseComponent();
                __builder3.CloseElement();

                __builder3.AddMarkupContent(103, "\r\n                ");
                __builder3.OpenElement(104, "div");
                __builder3.AddAttribute(105, "class", "field");
                __builder3.AddMarkupContent(106, "<label>Notiz (optional)</label>\r\n                    ");
                __builder3.OpenComponent<SfTextBox>(107);
                __builder3.AddComponentParameter(108, "Value", _edit.Notes);
                __builder3.AddComponentParameter(109, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => _edit.Notes = __value));
                __builder3.AddComponentParameter(110, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => _edit.Notes));
                __builder3.CloseComponent();
                __builder3.CloseElement();

                __builder3.AddMarkupContent(111, "\r\n                ");
                __builder3.OpenComponent<ErrorList>(112);
                __builder3.AddComponentParameter(113, "Errors", _errors);
                __builder3.CloseComponent();

                __builder3.CloseElement();
            }));
            __builder2.CloseComponent();

            __builder2.AddMarkupContent(114, "\r\n    ");
            __builder2.OpenComponent<DialogButtons>(115);
            __builder2.AddAttribute(116, "ChildContent", (RenderFragment)(__builder3 =>
            {
                if (!_isNew)
                {
                    __builder3.OpenComponent<DialogButton>(117);
                    __builder3.AddComponentParameter(118, "Content", "Löschen");
                    __builder3.AddComponentParameter(119, "CssClass", "e-flat");
                    __builder3.AddComponentParameter(120, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DeleteAsync(_edit)));
                    __builder3.CloseComponent();
                }

                __builder3.OpenComponent<DialogButton>(121);
                __builder3.AddComponentParameter(122, "Content", "Abbrechen");
                __builder3.AddComponentParameter(123, "CssClass", "e-outline");
                __builder3.AddComponentParameter(124, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => _dialogVisible = false));
                __builder3.CloseComponent();

                __builder3.AddMarkupContent(125, "\r\n        ");
                __builder3.OpenComponent<DialogButton>(126);
                __builder3.AddComponentParameter(127, "Content", "Speichern");
                __builder3.AddComponentParameter(128, "IsPrimary", true);
                __builder3.AddComponentParameter(129, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SaveAsync));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();

        __builder.AddMarkupContent(130, "\r\n\r\n");
        __builder.OpenComponent<ConfirmDialog>(131);
        __builder.AddComponentReferenceCapture(132, __value => _confirm = (ConfirmDialog)__value);
        __builder.CloseComponent();
    }
}
