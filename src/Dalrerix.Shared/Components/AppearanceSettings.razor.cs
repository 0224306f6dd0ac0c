using Microsoft.AspNetCore.Components;
using Dalrerix.Shared.Services;

namespace Dalrerix.Shared.Components;

/// <summary>
/// Die Ansicht für hell, dunkel oder automatisch.
///
/// Die Entscheidung hält der <see cref="ThemeService"/>.
/// </summary>
public partial class AppearanceSettings : IDisposable
{
    private bool _isApp;

    [Inject] private AppEnvironment App { get; set; } = null!;
    [Inject] private ThemeService Theme { get; set; } = null!;

    protected override void OnInitialized()
    {
        // Read once. The platform does not change while the component lives.
        _isApp = App.Platform is not AppPlatform.Web;

        // Must be removed in Dispose, or the singleton event keeps this component alive and calls
        // into it after disposal.
        Theme.Changed += OnThemeChanged;
    }

    private Task SelectAsync(ThemeMode mode) => Theme.SetModeAsync(mode);

    /// <summary>
    /// Changed may be raised outside the renderer's context, so the render goes through
    /// InvokeAsync.
    /// </summary>
    private void OnThemeChanged()
    {
        // Ohne das drehte der Umschalter seinen Knopf erst beim nächsten zufälligen Durchgang.
        InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        Theme.Changed -= OnThemeChanged;
    }

    private sealed record ThemeOption(ThemeMode Mode, string Label, string Icon, string Hint);

    private static readonly ThemeOption[] Options =
    [
        new(ThemeMode.System, "Wie das Gerät", "monitor", "Wechselt automatisch mit der Einstellung des Geräts"),
        new(ThemeMode.Light, "Hell", "sun", "Immer helle Darstellung"),
        new(ThemeMode.Dark, "Dunkel", "moon", "Immer dunkle Darstellung, schont nachts die Augen"),
    ];
}
