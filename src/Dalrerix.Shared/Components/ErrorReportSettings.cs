/*
 * Renders a card with a switch that turns error reporting on or off, plus this device's diagnostic
 * ID when one is known. The ErrorReporter is looked up optionally from the service provider during
 * initialization. When no reporter is registered, the component renders nothing and never calls
 * it. A switch change updates the local flag first and then persists it through the reporter.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Dalrerix.Shared.Diagnostics;
using Syncfusion.Blazor.Buttons;

namespace Dalrerix.Shared.Components;

/// <summary>Einstellungsbereich für Ein/Aus von Fehlerberichten.</summary>
public class ErrorReportSettings : ComponentBase
{
    [Inject] private IServiceProvider Services { get; set; } = default!;
    private ErrorReporter? _reporter;
    /// <summary>
    /// Defaults to on, and that value is shown until IsEnabledAsync returns, because Blazor may
    /// render before OnInitializedAsync completes.
    /// </summary>
    private bool _enabled = true;
    private string? _installationId;

    protected override async Task OnInitializedAsync()
    {
        // GetService returns null for an unregistered type, unlike an [Inject] property, which
        // throws. This lets hosts without a reporter still use the page.
        _reporter = Services.GetService(typeof(ErrorReporter)) as ErrorReporter;
        if (_reporter is null) return;
        _enabled = await _reporter.IsEnabledAsync();
        _installationId = await _reporter.GetInstallationIdAsync();
    }

    /// <summary>
    /// The switch is only rendered when _reporter was found, so it is non-null whenever this
    /// handler runs.
    /// </summary>
    private async Task SetEnabledAsync(bool value)
    {
        // The local flag is set before the awaited save so the switch reflects the new state at
        // once.
        _enabled = value;
        await _reporter!.SetEnabledAsync(value);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_reporter is null) return;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "card");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "section-head");
        builder.AddMarkupContent(4, "<h2 class=\"section-label\">Fehlerberichte</h2>");
        builder.OpenComponent<Icon>(5);
        builder.AddComponentParameter(6, "Name", "info");
        builder.AddComponentParameter(7, "CssClass", "muted");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(8, "label");
        builder.AddAttribute(9, "class", "switch-row");
        builder.OpenComponent<SfSwitch<bool>>(10);
        builder.AddComponentParameter(11, "Checked", _enabled);
        builder.AddComponentParameter(12, "CheckedChanged", EventCallback.Factory.Create<bool>(this, SetEnabledAsync));
        builder.CloseComponent();
        builder.AddMarkupContent(13, "<span>Fehlerberichte senden</span>");
        builder.CloseElement();

        builder.AddMarkupContent(14, "<p class=\"muted\">Bei einem Fehler sendet die App technische Angaben an valsarex: Fehlermeldung, App-Version, Betriebssystem und Gerätetyp – keine Ablesungen, Tarife oder anderen Daten aus der App. So können wir Fehler finden und beheben.</p>");

        // The ID paragraph is skipped when the reporter returns no installation ID.
        if (_installationId != null)
        {
            builder.OpenElement(15, "p");
            builder.AddAttribute(16, "class", "help");
            builder.AddMarkupContent(17, "Diagnose-ID dieses Geräts: ");
            builder.OpenElement(18, "strong");
            builder.AddContent(19, _installationId);
            builder.CloseElement();
            builder.AddMarkupContent(20, " – gib sie an, wenn du uns einen Fehler meldest.");
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
