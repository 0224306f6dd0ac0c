/*
 * Renders the settings page as a hand-built render tree: a page title, a page header that carries
 * the sign-out button, an optional account line, and a Syncfusion tab control with four tabs.
 * OnInitialized looks up the optional account service once, before the first render.
 * OnParametersSet maps the `tab` query value to a tab index before each render. That index and the
 * tab control's SelectedItemChanged callback keep the selected tab in step both ways.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dalrerix.Shared.Components;
using Dalrerix.Shared.Services;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Navigations;

namespace Dalrerix.Shared.Pages;

/// <summary>
/// Settings page: configure your tariffs, your meters, data import/export
/// and the appearance. Also shows the signed-in account and a sign-out
/// button when account information is available.
/// </summary>
[Route("/settings")]
public class Settings : ComponentBase
{
    /// <summary>
    /// Null when no IAccountInfo is registered; the account line and the sign-out button are then
    /// both left out.
    /// </summary>
    private IAccountInfo? _account;
    /// <summary>
    /// Index into the tabs in the order RenderTabItems emits them: 0 Tarife, 1 meters, 2 data, 3
    /// appearance.
    /// </summary>
    private int _selectedTab;

    // Deep link: `/settings?tab=zaehler` opens the meters tab,
    // `?tab=daten` the data tab and `?tab=darstellung` the appearance tab.
    [SupplyParameterFromQuery(Name = "tab")]
    public string? Tab { get; set; }

    protected override void OnInitialized()
    {
        // GetService returns null for an unregistered service, whereas an [Inject] property would
        // throw, so the page also works without accounts.
        _account = Services.GetService(typeof(IAccountInfo)) as IAccountInfo;
    }

    // Query-string changes trigger component reuse (no OnInitialized), so
    // re-read the tab here.
    protected override void OnParametersSet()
    {
        // Matching ignores case, so `?tab=Daten` becomes "daten" and gives 2. A missing or unknown
        // value, which includes a null Tab, falls back to 0.
        _selectedTab = Tab?.ToLowerInvariant() switch
        {
            "zaehler" => 1,
            "daten" => 2,
            "darstellung" => 3,
            _ => 0,
        };
    }

    [Inject] private IServiceProvider Services { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    /// <summary>
    /// Sequence numbers are fixed per call site and must stay unique and stable for Blazor's
    /// diffing. Helper methods therefore take their sequence as an argument.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            title.AddMarkupContent(2, "Einstellungen – Dalrerix")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenComponent<PageHead>(4);
        builder.AddComponentParameter(5, "Title", "Einstellungen");
        builder.AddComponentParameter(6, "Eyebrow", "Tarife, Zähler, Daten und Darstellung");
        builder.AddComponentParameter(7, "ActionsOnMobile", true);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderSignOutButton);
        builder.CloseComponent();

        if (_account != null)
        {
            builder.OpenElement(14, "p");
            builder.AddAttribute(15, "class", "account-line muted small");
            builder.AddContent(16, "Angemeldet als ");
            builder.OpenElement(17, "strong");
            builder.AddContent(18, _account.DisplayName);
            builder.CloseElement();
            var email = _account.Email;
            // Adds the email in parentheses only when it is set and differs from the display name;
            // otherwise the content is empty.
            builder.AddContent(19, email != null && email != _account.DisplayName ? " (" + email + ")" : "");
            builder.AddMarkupContent(20, " – deine Daten sind nur für dich sichtbar.");
            builder.CloseElement();
        }

        builder.OpenComponent<SfTab>(21);
        builder.AddComponentParameter(22, "CssClass", "settings-tabs");
        builder.AddComponentParameter(23, "SelectedItem", _selectedTab);
        // Writes the user's tab choice back, so later re-renders pass the current tab rather than
        // a stale index.
        builder.AddComponentParameter(24, "SelectedItemChanged",
            EventCallback.Factory.Create<int>(this, (int value) => { _selectedTab = value; }));
        builder.AddAttribute(25, "ChildContent", (RenderFragment)(tabs =>
        {
            tabs.OpenComponent<TabItems>(26);
            tabs.AddAttribute(27, "ChildContent", (RenderFragment)RenderTabItems);
            tabs.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Passed to PageHead as ChildContent; it emits nothing when there is no account.
    /// </summary>
    private void RenderSignOutButton(RenderTreeBuilder actions)
    {
        if (_account == null)
            return;

        actions.OpenComponent<SfButton>(9);
        actions.AddComponentParameter(10, "CssClass", "e-outline");
        actions.AddComponentParameter(11, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo(_account!.SignOutUrl, true)));
        actions.AddAttribute(12, "ChildContent", (RenderFragment)(label => label.AddContent(13, "Abmelden")));
        actions.CloseComponent();
    }

    private void RenderTabItems(RenderTreeBuilder items)
    {
        items.OpenComponent<TabItem>(28);
        // TextHeader consumes two sequence numbers (30 and 31), so the next attribute starts at
        // 32.
        items.AddAttribute(29, "ChildContent", TextHeader(30, "Tarife"));
        items.AddAttribute(32, "ContentTemplate", TabContent<TariffSettings>(33));
        items.CloseComponent();
        items.AddMarkupContent(34, "\r\n        ");

        items.OpenComponent<TabItem>(35);
        items.AddAttribute(36, "HeaderTemplate", (RenderFragment)(header =>
        {
            // Both labels are always emitted; which one shows is left to the label-long and
            // label-short classes.
            header.AddMarkupContent(37, "<span class=\"label-long\">Stromzähler</span>");
            header.AddMarkupContent(38, "<span class=\"label-short\">Zähler</span>");
        }));
        items.AddAttribute(39, "ContentTemplate", TabContent<MeterSettings>(40));
        items.CloseComponent();
        items.AddMarkupContent(41, "\r\n        ");

        items.OpenComponent<TabItem>(42);
        items.AddAttribute(43, "HeaderTemplate", (RenderFragment)(header =>
        {
            header.AddMarkupContent(44, "<span class=\"label-long\">Import und Export</span>");
            header.AddMarkupContent(45, "<span class=\"label-short\">Daten</span>");
        }));
        items.AddAttribute(46, "ContentTemplate", TabContent<DataSettings>(47));
        items.CloseComponent();
        items.AddMarkupContent(48, "\r\n        ");

        items.OpenComponent<TabItem>(49);
        items.AddAttribute(50, "ChildContent", TextHeader(51, "Darstellung"));
        items.AddAttribute(53, "ContentTemplate", TabContent<AppearanceSettings>(54));
        items.CloseComponent();
    }

    /// <summary>
    /// Uses `sequence` for the header component and `sequence + 1` for its Text parameter.
    /// </summary>
    private static RenderFragment TextHeader(int sequence, string text) => header =>
    {
        header.OpenComponent<TabHeader>(sequence);
        header.AddComponentParameter(sequence + 1, "Text", text);
        header.CloseComponent();
    };

    /// <summary>
    /// Renders TComponent with no parameters; each tab's content component handles its own settings
    /// area.
    /// </summary>
    private static RenderFragment TabContent<TComponent>(int sequence) where TComponent : IComponent => content =>
    {
        content.OpenComponent<TComponent>(sequence);
        content.CloseComponent();
    };
}
