/*
 * Renders a named line icon as an inline SVG element whose child shapes come from a fixed table of
 * markup strings keyed by icon name. The table is built once and only read, so every instance
 * shares it. Parameters set the name, pixel size and extra CSS classes, and BuildRenderTree
 * combines them into one svg element with fixed stroke styling.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Dalrerix.Shared.Components;

/// <summary>Inline line icon, drawn with <c>currentColor</c> so it inherits the surrounding text colour.</summary>
public class Icon : ComponentBase
{
    /// <summary>
    /// Maps each icon name to the raw SVG child markup drawn on a 24 by 24 grid. The default string
    /// comparer is used, so keys match case-sensitively: "Home" finds nothing, while "home" does.
    /// </summary>
    private static readonly Dictionary<string, string> Paths = new()
    {
        ["home"]         = "<path d=\"M3 11.5 12 3.5l9 8\"/><path d=\"M5.5 9.5v11h13v-11\"/>",
        ["readings"]     = "<rect x=\"5\" y=\"4.5\" width=\"14\" height=\"16.5\" rx=\"2\"/><path d=\"M9 4.5V3h6v1.5M8.5 10h7M8.5 13.5h7M8.5 17h4\"/>",
        ["chart"]        = "<path d=\"M4 20.5h16\"/><path d=\"M6.5 17.5v-5M10.5 17.5v-9M14.5 17.5v-6M18.5 17.5v-12\"/>",
        ["wallet"]       = "<rect x=\"3.5\" y=\"6.5\" width=\"17\" height=\"13\" rx=\"2\"/><path d=\"M6.5 6.5 16 3.5v3M15.5 13h2\"/>",
        ["sliders"]      = "<path d=\"M4 6.5h9M17 6.5h3M4 12h3M11 12h9M4 17.5h11M19 17.5h1\"/><circle cx=\"15\" cy=\"6.5\" r=\"2\"/><circle cx=\"9\" cy=\"12\" r=\"2\"/><circle cx=\"17\" cy=\"17.5\" r=\"2\"/>",
        ["plus"]         = "<path d=\"M12 5v14M5 12h14\"/>",
        ["edit"]         = "<path d=\"M4 20l1-4.5L15.5 5a2.12 2.12 0 0 1 3 3L8 18.5 4 20z\"/><path d=\"M13.5 7l3 3\"/>",
        ["trash"]        = "<path d=\"M3.5 6.5h17M8.5 6.5V4h7v2.5M6 6.5l1 14h10l1-14\"/>",
        ["moon"]         = "<path d=\"M20 14.5A8.5 8.5 0 1 1 9.5 4a7 7 0 0 0 10.5 10.5z\"/>",
        ["table"]        = "<rect x=\"3.5\" y=\"4.5\" width=\"17\" height=\"15\" rx=\"2\"/><path d=\"M3.5 9.5h17M3.5 14.5h17M9.5 9.5v10\"/>",
        ["sun"]          = "<circle cx=\"12\" cy=\"12\" r=\"4\"/><path d=\"M12 2.5v2M12 19.5v2M2.5 12h2M19.5 12h2M5.3 5.3l1.4 1.4M17.3 17.3l1.4 1.4M5.3 18.7l1.4-1.4M17.3 6.7l1.4-1.4\"/>",
        ["bolt"]         = "<path d=\"M13 2.5 5 13.5h6l-1 8 8-11h-6z\"/>",
        ["trophy"]       = "<path d=\"M8 3.5h8V9a4 4 0 0 1-8 0z\"/><path d=\"M8 5.5H5.5v1a3 3 0 0 0 2.6 3M16 5.5h2.5v1a3 3 0 0 1-2.6 3M12 13v4M8.5 20.5h7M9.5 20.5l.5-3.5h4l.5 3.5\"/>",
        ["calendar"]     = "<rect x=\"3.5\" y=\"5\" width=\"17\" height=\"15.5\" rx=\"2\"/><path d=\"M3.5 9.5h17M8 3v4M16 3v4\"/>",
        ["trend-up"]     = "<path d=\"M3.5 16.5l6-6 4 4 7-7\"/><path d=\"M15 7.5h5.5V13\"/>",
        ["trend-down"]   = "<path d=\"M3.5 7.5l6 6 4-4 7 7\"/><path d=\"M15 16.5h5.5V11\"/>",
        ["plug"]         = "<path d=\"M9 3v4M15 3v4M6.5 7h11v3a5.5 5.5 0 0 1-11 0zM12 15.5V21\"/>",
        ["leaf"]         = "<path d=\"M5 19C5 10.5 10 5 19.5 4.5 19 14 14 19 5 19z\"/><path d=\"M5 19l8-8\"/>",
        ["house-bolt"]   = "<path d=\"M3 11.5 12 3.5l9 8\"/><path d=\"M5.5 9.5v11h13v-11\"/><path d=\"M12.5 11 10 14.5h3.5l-2 3\"/>",
        ["euro"]         = "<circle cx=\"12\" cy=\"12\" r=\"8.5\"/><path d=\"M15 8.8a4 4 0 1 0 0 6.4M7.5 10.8h6M7.5 13.2h6\"/>",
        ["export"]       = "<path d=\"M12 15V3.5M7.5 8 12 3.5 16.5 8\"/><path d=\"M4 15.5v3a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2v-3\"/>",
        ["import"]       = "<path d=\"M12 3.5V15M7.5 10.5 12 15l4.5-4.5\"/><path d=\"M4 15.5v3a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2v-3\"/>",
        ["meter"]        = "<rect x=\"4.5\" y=\"3.5\" width=\"15\" height=\"17\" rx=\"2\"/><rect x=\"7.5\" y=\"6.5\" width=\"9\" height=\"4\" rx=\"1\"/><path d=\"M8 14.5h8M8 17.5h5\"/>",
        ["tag"]          = "<path d=\"M3.5 12.5v-8a1 1 0 0 1 1-1h8l8 8-9 9z\"/><circle cx=\"8\" cy=\"8\" r=\"1.5\"/>",
        ["info"]         = "<circle cx=\"12\" cy=\"12\" r=\"8.5\"/><path d=\"M12 11v5.5M12 7.5v.5\"/>",
        ["warning"]      = "<path d=\"M12 4 2.5 20h19z\"/><path d=\"M12 10v4.5M12 17v.5\"/>",
        ["check"]        = "<path d=\"m4.5 12.5 5 5 10-11\"/>",
        ["close"]        = "<path d=\"M5 5l14 14M19 5 5 19\"/>",
        ["menu"]         = "<path d=\"M4 7h16M4 12h16M4 17h16\"/>",
        ["chevron-right"]= "<path d=\"m9 5 7 7-7 7\"/>",
        ["clock"]        = "<circle cx=\"12\" cy=\"12\" r=\"8.5\"/><path d=\"M12 7.5V12l3 2\"/>",
        ["grid-out"]     = "<path d=\"M3.5 12h11M11 8l4 4-4 4\"/><path d=\"M19.5 4.5v15\"/>",
        ["panel"]        = "<path d=\"M5 4.5h14l2 10H3z\"/><path d=\"M4 9.5h16M9.5 4.5 9 14.5M14.5 4.5l.5 10M12 14.5v4M8 20.5h8\"/>",
        ["phone"]        = "<rect x=\"7\" y=\"2.5\" width=\"10\" height=\"19\" rx=\"2\"/><path d=\"M11 18.5h2\"/>",
        ["monitor"]      = "<rect x=\"3\" y=\"4\" width=\"18\" height=\"12.5\" rx=\"1.5\"/><path d=\"M9 20.5h6M12 16.5v4\"/>",
        ["refresh"]      = "<path d=\"M20 11.5A8 8 0 0 0 5.6 6.6L4 8.5\"/><path d=\"M4 4v4.5h4.5\"/><path d=\"M4 12.5a8 8 0 0 0 14.4 4.9l1.6-1.9\"/><path d=\"M20 20v-4.5h-4.5\"/>",
        ["external"]     = "<path d=\"M14 4.5h5.5V10M19.5 4.5 11 13\"/><path d=\"M18 14v4.5a1 1 0 0 1-1 1H5.5a1 1 0 0 1-1-1V7a1 1 0 0 1 1-1H10\"/>",
        ["percent"]      = "<path d=\"M18.5 5.5l-13 13\"/><circle cx=\"7\" cy=\"7\" r=\"2\"/><circle cx=\"17\" cy=\"17\" r=\"2\"/>",
        ["chevron-left"]  = "<path d=\"m15 5-7 7 7 7\"/>",
        ["chevron-down"]  = "<path d=\"m5 9 7 7 7-7\"/>",
        ["download"]      = "<path d=\"M12 3.5V15M7.5 10.5 12 15l4.5-4.5\"/><path d=\"M4 17.5v1a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2v-1\"/>",
        ["globe"]         = "<circle cx=\"12\" cy=\"12\" r=\"8.5\"/><path d=\"M3.5 12h17M12 3.5c2.3 2.4 3.5 5.2 3.5 8.5s-1.2 6.1-3.5 8.5c-2.3-2.4-3.5-5.2-3.5-8.5s1.2-6.1 3.5-8.5z\"/>",
        ["battery"]       = "<rect x=\"3\" y=\"7\" width=\"16\" height=\"10\" rx=\"2\"/><path d=\"M21 10.5v3M6.5 10v4M10 10v4\"/>",
        ["shield"]        = "<path d=\"M12 3 4.5 6v5.5c0 4.5 3.2 8 7.5 9.5 4.3-1.5 7.5-5 7.5-9.5V6z\"/><path d=\"m8.8 12.2 2.3 2.3 4.3-4.6\"/>",
        ["sparkles"]      = "<path d=\"M10 3.5 11.6 8 16 9.5l-4.4 1.6L10 15.5l-1.6-4.4L4 9.5 8.4 8z\"/><path d=\"M17.5 13.5l.8 2.2 2.2.8-2.2.8-.8 2.2-.8-2.2-2.2-.8 2.2-.8z\"/>",
        ["flag"]          = "<path d=\"M5.5 21V4\"/><path d=\"M5.5 4.5h12l-2.5 4 2.5 4h-12\"/>",
    };

    /// <summary>
    /// Selects the entry from Paths. A name not in the table still renders the svg element, just
    /// with no content. A null name makes TryGetValue throw ArgumentNullException.
    /// </summary>
    [Parameter, EditorRequired] public string Name { get; set; } = "";
    /// <summary>
    /// Pixel width and height. The drawing scales from the 24-unit viewBox, so Size 48 doubles
    /// every coordinate.
    /// </summary>
    [Parameter] public int Size { get; set; } = 24;
    /// <summary>
    /// Appended after the base "icon" class, so "muted" gives "icon muted". When it is null the
    /// attribute becomes "icon " with a trailing space.
    /// </summary>
    [Parameter] public string? CssClass { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers 0 to 12 are fixed per call site so the renderer can diff successive
        // renders. They must stay constant and ascending if attributes are added or reordered.
        builder.OpenElement(0, "svg");
        builder.AddAttribute(1, "class", $"icon {CssClass}");
        builder.AddAttribute(2, "width", Size);
        builder.AddAttribute(3, "height", Size);
        // Every entry in Paths uses this coordinate space, so changing it would shift or crop all
        // icons rather than resize them.
        builder.AddAttribute(4, "viewBox", "0 0 24 24");
        // With no fill, closed shapes such as rect and circle show only their outlines, which
        // keeps them consistent with the open paths.
        builder.AddAttribute(5, "fill", "none");
        builder.AddAttribute(6, "stroke", "currentColor");
        // Stroke width is measured in viewBox units, so it scales with Size: 1.5 units at Size 48
        // draws a 3 pixel line.
        builder.AddAttribute(7, "stroke-width", "1.5");
        builder.AddAttribute(8, "stroke-linecap", "round");
        builder.AddAttribute(9, "stroke-linejoin", "round");
        // Marks the icon as decorative, so assistive technology ignores it and any accessible name
        // must come from surrounding text.
        builder.AddAttribute(10, "aria-hidden", "true");
        builder.AddAttribute(11, "focusable", "false");
        // The cast to MarkupString inserts the table entry as raw markup rather than escaped text,
        // which is what turns the strings into SVG child elements.
        builder.AddContent(12, (MarkupString)(Paths.TryGetValue(Name, out var p) ? p : ""));
        builder.CloseElement();
    }
}
