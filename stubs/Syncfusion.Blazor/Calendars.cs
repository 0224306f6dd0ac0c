// Stands in for Syncfusion Blazor (part Syncfusion.Blazor.Calendars): SfDatePicker.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Calendars;

/// <summary>
/// A date field for DateTime or DateTime?, shown and read in Format (else the current culture's short date).
/// A date outside Min..Max is kept but marked as invalid.
/// </summary>
public class SfDatePicker<TValue> : SfInputBase<TValue>
{
    [Parameter] public string? Format { get; set; }
    [Parameter] public DateTime Min { get; set; } = DateTime.MinValue;
    [Parameter] public DateTime Max { get; set; } = DateTime.MaxValue;

    private Task ChangedAsync(string text)
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        if (text.Trim().Length == 0)
        {
            return default(TValue) is null ? SetAsync(default!) : Task.CompletedTask;
        }
        if (DateTime.TryParseExact(text.Trim(), Format ?? "d", culture, DateTimeStyles.None, out DateTime date)
            || DateTime.TryParse(text, culture, DateTimeStyles.None, out date))
        {
            return SetAsync((TValue)(object)date);
        }
        return Task.CompletedTask;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        DateTime? date = Value is DateTime value ? value : null;
        RenderInput(builder, date?.ToString(Format ?? "d", CultureInfo.CurrentCulture), ChangedAsync,
            invalid: date?.Date < Min.Date || date?.Date > Max.Date);
    }
}
