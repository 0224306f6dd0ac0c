// Stands in for Syncfusion Blazor (part Syncfusion.Blazor.DropDowns): SfDropDownList.
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.DropDowns;

/// <summary>A select list of the DataSource items; DropDownListFieldSettings names the text and value properties.</summary>
public class SfDropDownList<TValue, TItem> : SfContainer
{
    [Parameter] public IEnumerable<TItem>? DataSource { get; set; }
    [Parameter] public TValue Value { get; set; } = default!;
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>>? ValueExpression { get; set; }

    protected override void RenderView(RenderTreeBuilder builder)
    {
        DropDownListFieldSettings? fields = Child<DropDownListFieldSettings>();
        List<TItem> items = DataSource?.ToList() ?? [];
        // Renders a native select element with one option per item, where Syncfusion's
        // SfDropDownList draws its own input with a popup list.
        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "class", "e-ddl e-input");
        builder.AddAttribute(2, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            if (!int.TryParse(e.Value as string, out int index) || index < 0 || index >= items.Count) return Task.CompletedTask;
            Value = (TValue)Read(items[index], fields?.Value)!;
            return ValueChanged.InvokeAsync(Value);
        }));
        for (int i = 0; i < items.Count; i++)
        {
            builder.OpenElement(3, "option");
            builder.AddAttribute(4, "value", i);
            builder.AddAttribute(5, "selected", Equals(Read(items[i], fields?.Value), Value));
            builder.AddContent(6, Read(items[i], fields?.Text)?.ToString());
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}

public class DropDownListFieldSettings : SfPart
{
    [Parameter] public string? Text { get; set; }
    [Parameter] public string? Value { get; set; }
}
