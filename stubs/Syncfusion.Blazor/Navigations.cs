// Stands in for Syncfusion Blazor (part Syncfusion.Blazor.Navigations): SfTab with its items and headers.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Navigations;

/// <summary>Tabs: a row of headers, below it the content of the selected item (SelectedItem, @bind-SelectedItem).</summary>
public class SfTab : SfContainer
{
    private int _selected;

    [Parameter] public string? CssClass { get; set; }
    [Parameter] public int SelectedItem { get; set; }
    [Parameter] public EventCallback<int> SelectedItemChanged { get; set; }

    protected override void OnParametersSet() => _selected = SelectedItem;

    private Task SelectAsync(int index)
    {
        _selected = index;
        return SelectedItemChanged.InvokeAsync(index);
    }

    protected override void RenderView(RenderTreeBuilder builder)
    {
        List<TabItem> items = Child<TabItems>()?.All<TabItem>().ToList() ?? [];
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"e-tab {CssClass}".Trim());
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "e-tab-header");
        builder.AddAttribute(4, "role", "tablist");
        for (int i = 0; i < items.Count; i++)
        {
            int index = i;
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "role", "tab");
            builder.AddAttribute(8, "class", index == _selected ? "e-toolbar-item e-active" : "e-toolbar-item");
            builder.AddAttribute(9, "aria-selected", index == _selected ? "true" : "false");
            // A click switches the panel at once. This stub raises no Selecting or Selected event,
            // which the real SfTab raises when the selection changes.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAsync(index)));
            if (items[i].HeaderTemplate is { } header) builder.AddContent(11, header);
            else builder.AddContent(12, items[i].Child<TabHeader>()?.Text);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "e-content");
        builder.AddAttribute(15, "role", "tabpanel");
        if (_selected >= 0 && _selected < items.Count) builder.AddContent(16, items[_selected].ContentTemplate);
        builder.CloseElement();
        builder.CloseElement();
    }
}

public class TabItems : SfPart
{
}

/// <summary>One tab: its header is the HeaderTemplate or the TabHeader inside it.</summary>
public class TabItem : SfPart
{
    [Parameter] public RenderFragment? HeaderTemplate { get; set; }
    [Parameter] public RenderFragment? ContentTemplate { get; set; }
}

public class TabHeader : SfPart
{
    [Parameter] public string? Text { get; set; }
}
