/*
 * Holds the chosen theme mode and the resulting UiTheme, mirroring state kept by the browser
 * script dalrerixTheme. InitializeAsync reads that state and registers this object for
 * operating-system change callbacks. SetModeAsync stores a new choice through the script and
 * adopts the state it returns. Changed fires only when darkness actually flips.
 */
using Microsoft.JSInterop;

namespace Dalrerix.Shared.Services;

/// <summary>
/// Hell/dunkel/System. Ohne gewählten Modus folgt die App dem Betriebssystem und
/// wechselt mit ihm.
/// </summary>
public sealed class ThemeService : IDisposable
{
    public ThemeService(IJSRuntime js)
    {
        _js = js;
        // Until InitializeAsync runs, the theme is light and Mode is System, the enum default.
        Current = UiTheme.Light;
    }

    private readonly IJSRuntime _js;
    private DotNetObjectReference<ThemeService>? _reference;

    public ThemeMode Mode { get; private set; }

    public UiTheme Current { get; private set; }

    public event Action? Changed;

    public async Task InitializeAsync()
    {
        ThemeState state = await _js.InvokeAsync<ThemeState>("dalrerixTheme.state");
        Apply(state);

        // The reference is created only once, so repeated initialisation reuses it; Dispose
        // releases it.
        _reference ??= DotNetObjectReference.Create(this);
        await _js.InvokeVoidAsync("dalrerixTheme.watch", _reference);
    }

    public async Task SetModeAsync(ThemeMode mode)
    {
        bool wasDark = Current.IsDark;
        // The state returned by the script is applied, not the requested mode, so IsDark comes
        // from the script.
        ThemeState state = await _js.InvokeAsync<ThemeState>("dalrerixTheme.set", ToKey(mode));
        Apply(state);

        if (Current.IsDark != wasDark)
        {
            Changed?.Invoke();
        }
    }

    /// <summary>Wird vom Browser aufgerufen, wenn sich das Betriebssystem umstellt.</summary>
    [JSInvokable]
    public void OnSystemThemeChanged(bool isDark)
    {
        // Ignored while light or dark is chosen explicitly, or when darkness is unchanged, so
        // Changed is not raised without a visible change.
        if (Mode != ThemeMode.System || Current.IsDark == isDark)
        {
            return;
        }

        Current = new UiTheme(isDark);
        Changed?.Invoke();
    }

    private void Apply(ThemeState state)
    {
        Mode = state.Mode switch
        {
            "light" => ThemeMode.Light,
            "dark"  => ThemeMode.Dark,
            _       => ThemeMode.System
        };
        Current = new UiTheme(state.IsDark);
    }

    private static string ToKey(ThemeMode mode) => mode switch
    {
        ThemeMode.Light => "light",
        ThemeMode.Dark  => "dark",
        _               => "system"
    };

    public void Dispose() => _reference?.Dispose();

    private sealed record ThemeState(string Mode, bool IsDark);
}
