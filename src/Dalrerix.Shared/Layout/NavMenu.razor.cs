/*
 * Renders the sidebar's main navigation as a list of NavLink entries, one per item in a fixed
 * table of path, match mode, icon and label. The component has no state or parameters, so its
 * output is the same on every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Dalrerix.Shared.Components;

namespace Dalrerix.Shared.Layout;

public class NavMenu : ComponentBase
{
    /// <summary>
    /// The paths match the layout's tab bar, but the labels differ for two of the entries. An empty
    /// path with All marks only the root page as active, and Prefix keeps an entry active on its
    /// sub-pages.
    /// </summary>
    private static readonly (string path, NavLinkMatch match, string icon, string label)[] Links =
    {
        ("", NavLinkMatch.All, "home", "Übersicht"),
        ("readings", NavLinkMatch.Prefix, "readings", "Ablesungen"),
        ("analysis", NavLinkMatch.Prefix, "chart", "Analyse"),
        ("investments", NavLinkMatch.Prefix, "wallet", "Investitionen"),
        ("settings", NavLinkMatch.Prefix, "sliders", "Einstellungen")
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "aria-label", "Hauptnavigation");
        builder.OpenElement(2, "ul");
        builder.AddAttribute(3, "class", "nav-list");

        // The sequence numbers repeat for each item, and the lambda captures the current tuple for
        // the link's icon and label.
        foreach (var item in Links)
        {
            builder.OpenElement(4, "li");
            builder.OpenComponent<NavLink>(5);
            builder.AddComponentParameter(6, "class", "nav-link");
            builder.AddComponentParameter(7, "href", item.path);
            builder.AddComponentParameter(8, "Match", item.match);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<Icon>(10);
                content.AddComponentParameter(11, "Name", item.icon);
                content.CloseComponent();
                content.AddContent(12, item.label);
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }
}
