// Stands in for Syncfusion Blazor (part Syncfusion.Blazor.Inputs): SfTextBox, SfNumericTextBox and SfUploader.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Inputs;

/// <summary>A text field, or a text area when Multiline.</summary>
public class SfTextBox : SfInputBase<string>
{
    [Parameter] public bool Multiline { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) =>
        RenderInput(builder, Value, SetAsync, Multiline);
}

/// <summary>
/// A number field for decimal or decimal?, shown in Format and read in the current culture; the number is
/// rounded to Decimals and raised to Min. An empty field gives null (0 for decimal); unreadable text changes nothing.
/// </summary>
public class SfNumericTextBox<TValue> : SfInputBase<TValue>
{
    private bool _hasMin;

    [Parameter] public string? Format { get; set; }
    [Parameter] public int? Decimals { get; set; }
    /// <summary>
    /// Only a lower bound exists here; Syncfusion's SfNumericTextBox also takes a Max that caps the
    /// value.
    /// </summary>
    [Parameter] public TValue Min { get; set; } = default!;
    /// <summary>
    /// ShowSpinButton is accepted but never read, so no up and down buttons are drawn, unlike
    /// Syncfusion, which shows them by default.
    /// </summary>
    [Parameter] public bool ShowSpinButton { get; set; } = true;

    public override Task SetParametersAsync(ParameterView parameters)
    {
        _hasMin = parameters.TryGetValue<TValue>(nameof(Min), out _);
        return base.SetParametersAsync(parameters);
    }

    private Task ChangedAsync(string text)
    {
        decimal? number = null;
        if (text.Trim().Length > 0)
        {
            if (!decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal parsed))
            {
                return Task.CompletedTask;
            }
            if (Decimals is { } decimals) parsed = Math.Round(parsed, decimals, MidpointRounding.AwayFromZero);
            if (_hasMin && Min is decimal min && parsed < min) parsed = min;
            number = parsed;
        }
        return SetAsync((TValue)(object)(number ?? (default(TValue) is null ? null : 0m))!);
    }

    /// <summary>
    /// Only decimal values are displayed, and any other TValue renders an empty field; Syncfusion's
    /// SfNumericTextBox also supports int, long, double and float.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) =>
        RenderInput(builder, Value is decimal value ? value.ToString(Format ?? "G", CultureInfo.CurrentCulture) : null,
            ChangedAsync, inputMode: "decimal");
}

/// <summary>
/// A file picker (InputFile). Picked files are listed, marked when their extension is not allowed or they are
/// too large, and handed to UploaderEvents.ValueChange.
/// </summary>
public class SfUploader : SfContainer
{
    private IReadOnlyList<IBrowserFile> _files = [];

    /// <summary>
    /// AutoUpload is never read, and nothing is sent to a server; picked files only reach
    /// UploaderEvents.ValueChange, while Syncfusion uploads them to the configured save URL.
    /// </summary>
    [Parameter] public bool AutoUpload { get; set; } = true;
    [Parameter] public bool AllowMultiple { get; set; } = true;
    [Parameter] public string? AllowedExtensions { get; set; }
    [Parameter] public double MaxFileSize { get; set; } = double.MaxValue;

    private async Task PickedAsync(InputFileChangeEventArgs e)
    {
        _files = e.FileCount == 0 ? [] : AllowMultiple ? e.GetMultipleFiles(e.FileCount) : [e.File];
        Refresh();
        if (Child<UploaderEvents>() is { } events)
        {
            await events.ValueChange.InvokeAsync(new UploadChangeEventArgs
            {
                Files = [.. _files.Select(file => new UploadFiles { File = file })]
            });
        }
    }

    private string? Problem(IBrowserFile file) =>
        AllowedExtensions is { Length: > 0 } allowed
            && !allowed.Split(',').Any(ext => file.Name.EndsWith(ext.Trim(), StringComparison.OrdinalIgnoreCase))
            ? Text("Uploader_InvalidFileType")
            : file.Size > MaxFileSize ? Text("Uploader_InvalidMaxFileSize") : null;

    protected override void RenderView(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-upload");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "e-btn e-upload-browse-btn");
        builder.AddContent(4, Text("Uploader_Browse"));
        builder.OpenComponent<InputFile>(5);
        builder.AddComponentParameter(6, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, PickedAsync));
        builder.AddAttribute(7, "accept", AllowedExtensions);
        builder.AddAttribute(8, "multiple", AllowMultiple);
        builder.AddAttribute(9, "hidden", true);
        builder.CloseComponent();
        builder.CloseElement();
        if (_files.Count > 0)
        {
            builder.OpenElement(10, "ul");
            builder.AddAttribute(11, "class", "e-upload-files");
            foreach (IBrowserFile file in _files)
            {
                string? problem = Problem(file);
                builder.OpenElement(12, "li");
                builder.AddAttribute(13, "class", problem is null ? "e-upload-file-list" : "e-upload-file-list e-upload-fails");
                builder.AddContent(14, problem is null ? file.Name : $"{file.Name} – {problem}");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}

public class UploaderEvents : SfPart
{
    [Parameter] public EventCallback<UploadChangeEventArgs> ValueChange { get; set; }
}

public class UploadChangeEventArgs
{
    public List<UploadFiles> Files { get; set; } = [];
}

public class UploadFiles
{
    /// <summary>The picked file.</summary>
    public IBrowserFile File { get; set; } = default!;
}
