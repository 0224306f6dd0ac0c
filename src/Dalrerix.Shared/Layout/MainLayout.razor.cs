/*
 * Provides the app's page frame: a sidebar with the brand, the NavMenu and the account footer, a
 * top bar, the routed page body, a bottom tab bar, the About and update dialogs, and a toast host.
 * The theme, notification and navigation services feed it through events that are subscribed in
 * OnInitialized and removed in Dispose. The page body is rendered only after the first render has
 * loaded the theme through JS interop, and then inside a cascading theme value and an error
 * boundary. Account, update and error-report services are optional, and each one only switches on
 * the parts of the UI that use it.
 */
using System;
using System.Threading.Tasks;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Notifications;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Dalrerix.Shared.Components;
using Dalrerix.Shared.Diagnostics;
using Dalrerix.Shared.Services;

namespace Dalrerix.Shared.Layout;

public class MainLayout : LayoutComponentBase, IDisposable
{
    [Inject] private ILogger<MainLayout> Logger { get; set; } = default!;
    [Inject] private AppEnvironment Environment { get; set; } = default!;
    [Inject] private IServiceProvider Services { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ThemeService Theme { get; set; } = default!;
    [Inject] private NotificationService Notifications { get; set; } = default!;

    /// <summary>
    /// Rendered in both the sidebar and the top bar, so the two copies of the brand stay identical.
    /// </summary>
    private const string BrandMarkup =
        "<a class=\"brand\" href><img src=\"_content/Dalrerix.Shared/img/dalrerix-mark-white.svg\" alt width=\"40\" height=\"40\">\r\n" +
        "<span class=\"brand-text\"><span class=\"brand-name\">Dalrerix</span><span class=\"brand-by\">von valsarex</span></span></a>";

    /// <summary>
    /// Drives the bottom tab bar. The empty path with NavLinkMatch.All is active only on the root
    /// page, while Prefix keeps a tab active on its sub-pages too.
    /// </summary>
    private static readonly (string path, NavLinkMatch match, string icon, string label)[] TabLinks =
    {
        ("", NavLinkMatch.All, "home", "Übersicht"),
        ("readings", NavLinkMatch.Prefix, "readings", "Ablesungen"),
        ("analysis", NavLinkMatch.Prefix, "chart", "Analyse"),
        ("investments", NavLinkMatch.Prefix, "wallet", "Kosten"),
        ("settings", NavLinkMatch.Prefix, "sliders", "Mehr")
    };

    private UiTheme _theme = UiTheme.Light;
    /// <summary>
    /// Stays false until OnAfterRenderAsync has read the theme, and until then the main area shows
    /// only the loading placeholder instead of Body.
    /// </summary>
    private bool _themeReady;
    private IAccountInfo? _account;
    private UpdateService? _updates;
    /// <summary>
    /// The component references in this group are set by reference captures in BuildRenderTree, so
    /// they are null until the first render has finished.
    /// </summary>
    private SfToast? _toast;
    private AboutDialog? _about;
    private UpdateDialog? _updateDialog;
    private ErrorBoundary? _errorBoundary;
    private ErrorReporter? _errors;

    protected override void OnInitialized()
    {
        Notifications.Raised += OnNotification;
        Theme.Changed += OnThemeChanged;

        // These services are resolved as optional: GetService returns null when a type is not
        // registered, and the matching UI (account footer, update dialog, page tracking for error
        // reports) is then left out.
        _account = Services.GetService(typeof(IAccountInfo)) as IAccountInfo;
        _updates = Services.GetService(typeof(UpdateService)) as UpdateService;
        _errors = Services.GetService(typeof(ErrorReporter)) as ErrorReporter;
        if (_errors is not null)
        {
            _errors.Page = CurrentPage();
            // Subscribed only when an error reporter exists, because the handler has nothing else
            // to do.
            Nav.LocationChanged += OnLocationChanged;
        }
    }

    protected override void OnParametersSet()
    {
        // Ohne dies bleibt die Fehlerseite stehen, obwohl der Nutzer längst
        // woanders ist: Die Grenze ist komponentengebunden, Seitenwechsel allein
        // leeren sie nicht.
        _errorBoundary?.Recover();
        // The router passes a new Body on each page change, which makes this method run, so the
        // reported page is refreshed here as well as in OnLocationChanged.
        if (_errors is not null) _errors.Page = CurrentPage();
    }

    /// <summary>
    /// Strips the query and fragment and adds a leading slash, e.g. base-relative
    /// "readings?x=1#top" gives "/readings", and the app root gives "/".
    /// </summary>
    private string CurrentPage() =>
        "/" + Nav.ToBaseRelativePath(Nav.Uri).Split('?', '#')[0];

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        if (_errors is not null) _errors.Page = CurrentPage();
    }

    private void ShowAbout() => _about!.Show();

    private void ShowUpdate(AvailableUpdate update) => _updateDialog?.Show(update);

    private void SignOut() => Nav.NavigateTo(_account!.SignOutUrl, forceLoad: true);

    /// <summary>Kürzel für den Avatar: Anfangsbuchstaben der ersten ein, zwei Namenswörter.</summary>
    private static string Initials(string name)
    {
        // RemoveEmptyEntries ensures every part has at least one character, so the [..1] slices
        // below cannot fail. For example "foo.bar@baz" splits into foo, bar and baz and yields
        // "FB", and a name made only of separators yields "?".
        var parts = name.Split(new[] { ' ', '.', '@', '-', '_' }, StringSplitOptions.RemoveEmptyEntries);
        return parts.Length switch
        {
            0 => "?",
            1 => parts[0][..1].ToUpperInvariant(),
            _ => (parts[0][..1] + parts[1][..1]).ToUpperInvariant()
        };
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // JS interop is not available before the first render, so the theme and update check run
        // only once, here.
        if (!firstRender) return;

        try
        {
            await Theme.InitializeAsync();
        }
        catch (JSDisconnectedException)
        {
            // The circuit is gone, so nothing further is rendered and _themeReady stays false.
            return;
        }
        catch (Exception ex)
        {
            // Any other failure is only logged, and the layout continues with whatever
            // Theme.Current holds so that the page still appears.
            Logger.LogError(ex, "Hell/Dunkel konnte nicht geladen werden.");
        }

        _theme = Theme.Current;
        _themeReady = true;
        // Needed because this lifecycle method does not trigger a re-render, and without it the
        // loading placeholder would stay.
        StateHasChanged();

        // Update checks run only in release builds and only when the update service is registered.
        // A found update opens the dialog straight away.
        if (_updates is not null && Environment.Version.IsReleaseBuild)
        {
            var result = await _updates.CheckAsync();
            if (result.Update is { } update) ShowUpdate(update);
        }
    }

    private void OnNotification(string message, NotificationKind kind)
    {
        // The event can be raised outside the renderer's synchronization context, so the work is
        // marshalled with InvokeAsync, and the task is discarded so the raiser does not wait. A
        // message that arrives before the toast reference is captured is dropped.
        _ = InvokeAsync(async () =>
        {
            if (_toast is null) return;

            await _toast.ShowAsync(new ToastModel
            {
                Content = message,
                CssClass = kind switch
                {
                    NotificationKind.Success => "e-toast-success",
                    NotificationKind.Warning => "e-toast-warning",
                    NotificationKind.Error => "e-toast-danger",
                    _ => "e-toast-info"
                },
                Timeout = kind == NotificationKind.Error ? 10_000 : 5_000
            });
        });
    }

    /// <summary>
    /// Marshalled onto the renderer for the same reason as OnNotification, then re-rendered so the
    /// cascading theme value reaches the pages.
    /// </summary>
    private void OnThemeChanged() => InvokeAsync(() =>
    {
        _theme = Theme.Current;
        StateHasChanged();
    });

    public void Dispose()
    {
        Notifications.Raised -= OnNotification;
        Theme.Changed -= OnThemeChanged;
        // Removing a handler that was never added is a no-op, so this is harmless when no error
        // reporter was present.
        Nav.LocationChanged -= OnLocationChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so the Blazor diff can match frames between renders.
        // Inside the loops the same numbers repeat for each item.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "shell");

        builder.OpenElement(2, "aside");
        builder.AddAttribute(3, "class", "sidebar");
        builder.AddMarkupContent(4, BrandMarkup);
        builder.OpenComponent<NavMenu>(5);
        builder.CloseComponent();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "sidebar-footer");
        if (_account is not null)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "sidebar-account");
            builder.AddAttribute(10, "title", _account.Email);
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "sidebar-avatar");
            builder.AddAttribute(13, "aria-hidden", "true");
            builder.AddContent(14, Initials(_account.DisplayName));
            builder.CloseElement();
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "sidebar-account-text");
            builder.OpenElement(17, "strong");
            builder.AddContent(18, _account.DisplayName);
            builder.CloseElement();
            // The email appears as a second line only when it exists and differs from the display
            // name, so the same text is not shown twice.
            if (_account.Email is { } email && email != _account.DisplayName)
            {
                builder.OpenElement(19, "small");
                builder.AddContent(20, email);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "sidebar-actions");
        builder.OpenElement(23, "button");
        builder.AddAttribute(24, "class", "sidebar-action");
        builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAbout));
        builder.OpenComponent<Icon>(26);
        builder.AddComponentParameter(27, "Name", "info");
        builder.AddComponentParameter(28, "Size", 18);
        builder.CloseComponent();
        builder.AddContent(29, "Über Dalrerix");
        builder.CloseElement();
        if (_account is not null)
        {
            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "class", "sidebar-action");
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SignOut));
            builder.OpenComponent<Icon>(33);
            builder.AddComponentParameter(34, "Name", "close");
            builder.AddComponentParameter(35, "Size", 18);
            builder.CloseComponent();
            builder.AddContent(36, "Abmelden");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(37, "span");
        builder.AddContent(38, "Version ");
        builder.AddContent(39, Environment.Version.Version.ToString(3));
        builder.AddContent(40, " · valsarex – der Weg zur smarten Lösung");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "shell-main");

        builder.OpenElement(43, "header");
        builder.AddAttribute(44, "class", "topbar");
        builder.AddMarkupContent(45, BrandMarkup);
        builder.OpenElement(46, "button");
        builder.AddAttribute(47, "class", "topbar-btn");
        builder.AddAttribute(48, "aria-label", "Über Dalrerix");
        builder.AddAttribute(49, "title", "Über Dalrerix");
        builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAbout));
        builder.OpenComponent<Icon>(51);
        builder.AddComponentParameter(52, "Name", "info");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(53, "main");
        builder.AddAttribute(54, "class", "content");
        // The demo banner's button reuses SignOut, so leaving the demo goes to the account's
        // sign-out URL with a full page load.
        if (_account is { IsDemo: true })
        {
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "demo-banner");
            builder.AddAttribute(57, "role", "note");
            builder.OpenComponent<Icon>(58);
            builder.AddComponentParameter(59, "Name", "sparkles");
            builder.AddComponentParameter(60, "Size", 20);
            builder.CloseComponent();
            builder.AddMarkupContent(61, "<span><strong>Demo mit Beispieldaten.</strong> Probier alles aus – deine Änderungen sieht niemand sonst. Nach 24 Stunden endet die Demo und wird gelöscht.</span>");
            builder.OpenComponent<SfButton>(62);
            builder.AddComponentParameter(63, "CssClass", "e-primary");
            builder.AddComponentParameter(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SignOut));
            builder.AddAttribute(65, "ChildContent", (RenderFragment)(content => content.AddContent(66, "Eigenes Konto anlegen")));
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The cascading theme value and error boundary wrap Body only once the theme is known, so
        // pages never render with the default theme first.
        if (_themeReady)
        {
            builder.OpenComponent<CascadingValue<UiTheme>>(67);
            builder.AddComponentParameter(68, "Value", _theme);
            builder.AddComponentParameter(69, "ChildContent", (RenderFragment)(themed =>
            {
                themed.OpenComponent<ErrorBoundary>(70);
                themed.AddAttribute(71, "ChildContent", (RenderFragment)(body => body.AddContent(72, Body)));
                themed.AddAttribute(73, "ErrorContent", (RenderFragment<Exception>)(error => fallback =>
                {
                    fallback.OpenElement(74, "section");
                    fallback.AddAttribute(75, "class", "card stack");
                    fallback.AddAttribute(76, "role", "alert");
                    fallback.OpenElement(77, "div");
                    fallback.AddAttribute(78, "class", "notice warning");
                    fallback.OpenComponent<Icon>(79);
                    fallback.AddComponentParameter(80, "Name", "warning");
                    fallback.AddComponentParameter(81, "Size", 20);
                    fallback.CloseComponent();
                    fallback.AddMarkupContent(82, "<span>Beim Anzeigen dieser Seite ist ein Fehler aufgetreten.</span>");
                    fallback.CloseElement();
                    fallback.OpenElement(83, "div");
                    fallback.AddAttribute(84, "class", "form-actions");
                    fallback.OpenComponent<SfButton>(85);
                    fallback.AddComponentParameter(86, "CssClass", "e-primary btn-with-icon");
                    // Recover clears the boundary's error state and renders Body again.
                    // OnParametersSet does the same on every page change.
                    fallback.AddComponentParameter(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _errorBoundary?.Recover()));
                    fallback.AddAttribute(88, "ChildContent", (RenderFragment)(label =>
                    {
                        label.OpenComponent<Icon>(89);
                        label.AddComponentParameter(90, "Name", "refresh");
                        label.AddComponentParameter(91, "Size", 20);
                        label.CloseComponent();
                        label.AddContent(92, "Erneut versuchen");
                    }));
                    fallback.CloseComponent();
                    fallback.CloseElement();
                    fallback.CloseElement();
                }));
                // Captured so that OnParametersSet and the retry button can reach the boundary.
                themed.AddComponentReferenceCapture(93, value => _errorBoundary = (ErrorBoundary)value);
                themed.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.AddMarkupContent(94, "<div class=\"loading\">Dalrerix wird geladen …</div>");
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(95, "nav");
        builder.AddAttribute(96, "class", "tabbar");
        builder.AddAttribute(97, "aria-label", "Hauptnavigation");
        // Each captured tuple feeds the ChildContent lambda, so every tab shows its own icon and
        // label.
        foreach (var item in TabLinks)
        {
            builder.OpenComponent<NavLink>(98);
            builder.AddComponentParameter(99, "class", "tab-item");
            builder.AddComponentParameter(100, "href", item.path);
            builder.AddComponentParameter(101, "Match", item.match);
            builder.AddAttribute(102, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(103, "span");
                content.AddAttribute(104, "class", "tab-icon");
                content.OpenComponent<Icon>(105);
                content.AddComponentParameter(106, "Name", item.icon);
                content.CloseComponent();
                content.CloseElement();
                content.AddContent(107, item.label);
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<AboutDialog>(108);
        builder.AddComponentParameter(109, "OnUpdateFound", EventCallback.Factory.Create<AvailableUpdate>(this, ShowUpdate));
        // ShowAbout dereferences this reference without a check. It is captured on every render
        // because the dialog is always rendered.
        builder.AddComponentReferenceCapture(110, value => _about = (AboutDialog)value);
        builder.CloseComponent();

        // The update dialog exists only with an update service, and ShowUpdate uses a null check
        // because the reference can be missing.
        if (_updates is not null)
        {
            builder.OpenComponent<UpdateDialog>(111);
            builder.AddComponentParameter(112, "Updates", _updates);
            builder.AddComponentReferenceCapture(113, value => _updateDialog = (UpdateDialog)value);
            builder.CloseComponent();
        }

        // These are the toast defaults. OnNotification sets its own timeout and CSS class for each
        // message.
        builder.OpenComponent<SfToast>(114);
        builder.AddComponentParameter(115, "Timeout", 5000);
        builder.AddComponentParameter(116, "ShowCloseButton", true);
        builder.AddAttribute(117, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<ToastPosition>(118);
            content.AddComponentParameter(119, "X", "Right");
            content.AddComponentParameter(120, "Y", "Top");
            content.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(121, value => _toast = (SfToast)value);
        builder.CloseComponent();
    }
}
