/*
 * Renders the data settings tab as four blocks: an import card that turns an uploaded .xlsx file
 * into a preview and can replace all stored data with it, an export card for Excel and CSV files,
 * a card for downloading the sample workbook, and the error-report section. A picked file goes
 * through OnFileSelectedAsync, which buffers the upload and asks DataTransferService for an
 * ImportData preview. That preview stays in _preview until ImportAsync passes it to
 * ReplaceAllAsync or the discard button drops it. The export handlers get bytes from
 * DataTransferService and store them through IFileSaveService, and all handlers share _busy.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dalrerix.Core.ImportExport;
using Dalrerix.Core.Models;
using Dalrerix.Shared.Services;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;

namespace Dalrerix.Shared.Components;

/// <summary>
/// Einstellungsbereich Daten: Excel importieren (inkl. Mustertabelle), Excel- und CSV-Export.
/// </summary>
public class DataSettings : ComponentBase
{
    /// <summary>
    /// 10 * 1024 * 1024 = 10,485,760 bytes, the same 10 MB named in the read-error message. The
    /// same value limits the server-side read stream and is passed to the uploader as its
    /// client-side limit.
    /// </summary>
    private const long MaxFileSize = 10L * 1024 * 1024;
    /// <summary>
    /// MIME type of an Office Open XML workbook, used for both the backup export and the sample
    /// workbook.
    /// </summary>
    private const string XlsxContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

    /// <summary>
    /// Parsed but not yet applied import. While it is non-null, the preview block with the import
    /// button is rendered, which is why ImportAsync can rely on it being set.
    /// </summary>
    private ImportData? _preview;
    /// <summary>
    /// Message from a failed read or parse, shown under the uploader. It is reset on every new file
    /// selection.
    /// </summary>
    private string? _importError;
    /// <summary>
    /// Errors from the last ReplaceAllAsync call, handed to ErrorList. An empty list renders
    /// nothing.
    /// </summary>
    private IReadOnlyList<string> _errors = [];
    /// <summary>
    /// Set after each successful parse. It switches on the "replaces all data" notice and changes
    /// the import button's label.
    /// </summary>
    private bool _hasExistingData;
    /// <summary>
    /// True while an import or export runs. It drives the Disabled state of the import and export
    /// buttons.
    /// </summary>
    private bool _busy;

    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private NotificationService Notify { get; set; } = default!;
    [Inject] private IFileSaveService FileSave { get; set; } = default!;
    [Inject] private DataTransferService Transfer { get; set; } = default!;

    /// <summary>
    /// Clears the preview, the error and the import errors first, so a failing new file never
    /// leaves the previous preview on screen beside the new error.
    /// </summary>
    private async Task OnFileSelectedAsync(UploadChangeEventArgs args)
    {
        _preview = null;
        _importError = null;
        _errors = [];

        // Only the first file is used, which matches AllowMultiple=false on the uploader. With no
        // file the method returns with the state already cleared.
        var file = args.Files.FirstOrDefault();
        if (file is null) return;

        try
        {
            // The whole upload is copied into a MemoryStream so ReadImportFile gets a seekable
            // stream. The browser stream is disposed right after the copy by the inner using
            // block.
            await using var buffer = new MemoryStream();
            // A file larger than MaxFileSize makes the read fail with an IOException, which is
            // caught below and shown with the 10 MB message.
            await using (var upload = file.File.OpenReadStream(MaxFileSize))
            {
                await upload.CopyToAsync(buffer);
            }
            // Rewinds after the copy. Without this, ReadImportFile would start at the end of the
            // buffer and see no data.
            buffer.Position = 0;

            _preview = Transfer.ReadImportFile(buffer);
            // Existing data is only checked after a successful parse. On failure _preview stays
            // null, so a stale value here is never shown.
            _hasExistingData = await Transfer.HasDataAsync();
        }
        catch (ImportException exception)
        {
            // The import error's own message is shown unchanged. Exception types other than the
            // two caught here propagate to the caller.
            _importError = exception.Message;
        }
        catch (IOException)
        {
            _importError = "Die Datei konnte nicht gelesen werden (maximal 10 MB).";
        }
    }

    /// <summary>
    /// Applies the previewed data by replacing everything stored. It relies on _preview being set,
    /// since its button only exists inside the preview block.
    /// </summary>
    private async Task ImportAsync()
    {
        _busy = true;
        var result = await Transfer.ReplaceAllAsync(_preview!);
        _busy = false;
        // The errors are stored before the success check, so a failed replace keeps the preview
        // open and lists the reasons through ErrorList beneath it.
        _errors = result.Errors;
        if (!result.Success) return;

        // Reads the reading count from _preview before the next line clears it; swapping the two
        // lines would dereference null.
        Notify.Success($"{_preview!.Readings.Count} Ablesungen importiert.");
        _preview = null;
        // An empty URI navigates to the app's base address, and forceLoad false keeps this an
        // in-app navigation without reloading the page.
        Nav.NavigateTo("", forceLoad: false);
    }

    /// <summary>
    /// Builds the complete workbook and saves it under a name stamped with today's date as
    /// yyyy-MM-dd. The finally block resets _busy even if exporting or saving throws.
    /// </summary>
    private async Task ExportExcelAsync()
    {
        _busy = true;
        try
        {
            var bytes = await Transfer.ExportExcelAsync();
            await FileSave.SaveAsync(
                $"Dalrerix_{DateTime.Today:yyyy-MM-dd}.xlsx",
                XlsxContentType,
                bytes);
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// The sample workbook is created synchronously and saved under a fixed name. _busy is still
    /// set so the buttons stay disabled while the save runs.
    /// </summary>
    private async Task ExportTemplateAsync()
    {
        _busy = true;
        try
        {
            var bytes = Transfer.CreateTemplate();
            await FileSave.SaveAsync(
                "Dalrerix-Mustertabelle.xlsx",
                XlsxContentType,
                bytes);
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Same flow as the Excel export, but the file gets a date-stamped .csv name and the text/csv
    /// type.
    /// </summary>
    private async Task ExportCsvAsync()
    {
        _busy = true;
        try
        {
            var bytes = await Transfer.ExportCsvAsync();
            await FileSave.SaveAsync($"Dalrerix-Auswertung_{DateTime.Today:yyyy-MM-dd}.csv", "text/csv", bytes);
        }
        finally
        {
            _busy = false;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each sequence number is a fixed literal tied to its call site and rises through the
        // method, which Blazor's diffing needs. Items in a loop therefore reuse the same numbers
        // on every pass.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tab-pane stack");

        // Import
        builder.OpenElement(2, "section");
        builder.AddAttribute(3, "class", "card");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "section-head");
        builder.AddMarkupContent(6, "<h2 class=\"section-label\">Excel importieren</h2>");
        builder.OpenComponent<Icon>(7);
        builder.AddComponentParameter(8, "Name", "import");
        builder.AddComponentParameter(9, "CssClass", "muted");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(10, "<p class=\"muted\">Für deine bestehende PV-Tabelle (Blätter „Übersicht“ und „Überschuss“), für Backups dieser App und für die Mustertabelle. Strompreise und Einspeisevergütung werden aus den Formeln übernommen, Zählerwechsel automatisch erkannt.</p>");

        // AutoUpload makes the Syncfusion uploader raise its change event as soon as a file is
        // chosen. AllowedExtensions limits the picker to .xlsx, and MaxFileSize is passed as a
        // double as that parameter expects.
        builder.OpenComponent<SfUploader>(11);
        builder.AddComponentParameter(12, "AutoUpload", true);
        builder.AddComponentParameter(13, "AllowMultiple", false);
        builder.AddComponentParameter(14, "AllowedExtensions", ".xlsx");
        builder.AddComponentParameter(15, "MaxFileSize", (double)MaxFileSize);
        // The uploader takes its event handlers from an UploaderEvents child component in its
        // ChildContent, so ValueChange is wired up there to OnFileSelectedAsync.
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<UploaderEvents>(17);
            content.AddComponentParameter(18, "ValueChange",
                EventCallback.Factory.Create<UploadChangeEventArgs>(this, OnFileSelectedAsync));
            content.CloseComponent();
        }));
        builder.CloseComponent();

        if (_importError != null)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "notice error spaced");
            builder.OpenComponent<Icon>(21);
            builder.AddComponentParameter(22, "Name", "warning");
            builder.AddComponentParameter(23, "Size", 20);
            builder.CloseComponent();
            builder.OpenElement(24, "span");
            builder.AddContent(25, _importError);
            builder.CloseElement();
            builder.CloseElement();
        }

        // The preview block, which holds the counts, the tariffs, the warnings, the replace
        // notice, the import errors and the action buttons, appears only while a parsed file is
        // pending.
        if (_preview is { } preview)
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "form-grid spaced");

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "reference");
            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "field-label");
            builder.AddContent(32, "Vorschau: ");
            builder.AddContent(33, preview.Format);
            builder.CloseElement();

            builder.AddMarkupContent(34, "<span>Ablesungen</span>");
            builder.OpenElement(35, "strong");
            builder.AddContent(36, preview.Readings.Count);
            builder.AddContent(37, " (");
            // The range shows the dates of the first and last readings in list order. With no
            // readings, FirstOrDefault yields null and a null date is passed to Format.Day.
            builder.AddContent(38, Format.Day(preview.Readings.FirstOrDefault()?.Date));
            builder.AddMarkupContent(39, " – ");
            builder.AddContent(40, Format.Day(preview.Readings.LastOrDefault()?.Date));
            builder.AddContent(41, ")");
            builder.CloseElement();

            builder.AddMarkupContent(42, "<span>Stromzähler</span>");
            builder.OpenElement(43, "strong");
            builder.AddContent(44, preview.Meters.Count);
            builder.CloseElement();

            builder.AddMarkupContent(45, "<span>Tarife</span>");
            builder.OpenElement(46, "strong");
            builder.AddContent(47, preview.Tariffs.Count);
            builder.CloseElement();

            builder.AddMarkupContent(48, "<span>Investitionen</span>");
            builder.OpenElement(49, "strong");
            builder.AddContent(50, preview.Investments.Count);
            builder.AddContent(51, ", gesamt ");
            // Sums all investment amounts for the total. An empty list sums to 0.
            builder.AddContent(52, Format.Euro(preview.Investments.Sum(investment => investment.Amount)));
            builder.CloseElement();
            builder.CloseElement();

            // The tariff list is omitted entirely when the file has no tariffs.
            if (preview.Tariffs.Count > 0)
            {
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "list");
                // Every tariff row reuses sequence numbers 55 to 67 and has no key, so rows are
                // matched by position when the preview re-renders.
                foreach (var tariff in preview.Tariffs)
                {
                    builder.OpenElement(55, "div");
                    builder.AddAttribute(56, "class", "list-item");
                    builder.OpenElement(57, "span");
                    builder.AddAttribute(58, "class", "list-title");
                    builder.AddContent(59, "ab ");
                    builder.AddContent(60, Format.Day(tariff.ValidFrom));
                    builder.CloseElement();
                    builder.OpenElement(61, "span");
                    builder.AddAttribute(62, "class", "list-meta");
                    builder.AddMarkupContent(63, "Einspeisevergütung ");
                    builder.AddContent(64, Format.Rate(tariff.FeedInTariff));
                    builder.CloseElement();
                    builder.OpenElement(65, "span");
                    builder.AddAttribute(66, "class", "list-amount");
                    builder.AddContent(67, Format.Rate(tariff.ElectricityPrice));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Each warning from the parse gets its own notice. These do not block the import.
            foreach (var warning in preview.Warnings)
            {
                builder.OpenElement(68, "div");
                builder.AddAttribute(69, "class", "notice warning");
                builder.OpenComponent<Icon>(70);
                builder.AddComponentParameter(71, "Name", "warning");
                builder.AddComponentParameter(72, "Size", 20);
                builder.CloseComponent();
                builder.OpenElement(73, "span");
                builder.AddContent(74, warning);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Only shown when data already exists, because ReplaceAllAsync overwrites all of it.
            if (_hasExistingData)
            {
                builder.OpenElement(75, "div");
                builder.AddAttribute(76, "class", "notice error");
                builder.OpenComponent<Icon>(77);
                builder.AddComponentParameter(78, "Name", "info");
                builder.AddComponentParameter(79, "Size", 20);
                builder.CloseComponent();
                builder.AddMarkupContent(80, "<span>Der Import ersetzt alle vorhandenen Daten. Erstelle vorher ein Backup über den Excel-Export.</span>");
                builder.CloseElement();
            }

            // Rendered on every pass. ErrorList itself outputs nothing until ImportAsync stores
            // errors.
            builder.OpenComponent<ErrorList>(81);
            builder.AddComponentParameter(82, "Errors", _errors);
            builder.CloseComponent();

            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "form-actions");
            builder.OpenComponent<SfButton>(85);
            builder.AddComponentParameter(86, "CssClass", "e-primary");
            builder.AddComponentParameter(87, "Disabled", _busy);
            builder.AddComponentParameter(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ImportAsync));
            builder.AddAttribute(89, "ChildContent", (RenderFragment)(content =>
                content.AddContent(90, _hasExistingData ? "Daten ersetzen" : "Importieren")));
            builder.CloseComponent();
            builder.OpenComponent<SfButton>(91);
            builder.AddComponentParameter(92, "CssClass", "e-outline");
            // Discarding only nulls _preview, which hides the whole block. The errors and the
            // existing-data flag are reset by the next file selection.
            builder.AddComponentParameter(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _preview = null; }));
            builder.AddAttribute(94, "ChildContent", (RenderFragment)(content =>
                content.AddContent(95, "Verwerfen")));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
        // Closes the import section, so that the export and sample cards render whether or not a
        // preview exists.
        builder.CloseElement();

        // Export
        builder.OpenElement(96, "section");
        builder.AddAttribute(97, "class", "card");
        builder.OpenElement(98, "div");
        builder.AddAttribute(99, "class", "section-head");
        builder.AddMarkupContent(100, "<h2 class=\"section-label\">Exportieren und sichern</h2>");
        builder.OpenComponent<Icon>(101);
        builder.AddComponentParameter(102, "Name", "export");
        builder.AddComponentParameter(103, "CssClass", "muted");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(104, "<p class=\"muted\">Die Excel-Datei enthält die komplette Auswertung und alle Rohdaten. Sie dient zugleich als Backup und lässt sich hier wieder importieren – wichtig, weil die App-Daten nur auf diesem Gerät gespeichert sind.</p>");
        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "form-actions");
        builder.OpenComponent<SfButton>(107);
        builder.AddComponentParameter(108, "CssClass", "e-primary btn-with-icon");
        builder.AddComponentParameter(109, "Disabled", _busy);
        builder.AddComponentParameter(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportExcelAsync));
        builder.AddAttribute(111, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Icon>(112);
            content.AddComponentParameter(113, "Name", "export");
            content.AddComponentParameter(114, "Size", 20);
            content.CloseComponent();
            content.AddContent(115, "Excel-Backup");
        }));
        builder.CloseComponent();
        builder.OpenComponent<SfButton>(116);
        builder.AddComponentParameter(117, "CssClass", "e-outline");
        builder.AddComponentParameter(118, "Disabled", _busy);
        builder.AddComponentParameter(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportCsvAsync));
        builder.AddAttribute(120, "ChildContent", (RenderFragment)(content =>
            content.AddContent(121, "CSV-Auswertung")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Mustertabelle
        builder.OpenElement(122, "section");
        builder.AddAttribute(123, "class", "card");
        builder.OpenElement(124, "div");
        builder.AddAttribute(125, "class", "section-head");
        builder.AddMarkupContent(126, "<h2 class=\"section-label\">Mustertabelle für Excel</h2>");
        builder.OpenComponent<Icon>(127);
        builder.AddComponentParameter(128, "Name", "table");
        builder.AddComponentParameter(129, "CssClass", "muted");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(130, "<p class=\"muted\">Eine Excel-Tabelle mit Beispielwerten und fertigen Formeln, die wie die App rechnen – auch bei Zähler- und Tarifwechseln. Zum Ausprobieren oder um die Ablesungen zunächst in Excel zu führen: eigene Werte eintragen und die Datei jederzeit oben wieder importieren.</p>");
        builder.OpenElement(131, "div");
        builder.AddAttribute(132, "class", "form-actions");
        builder.OpenComponent<SfButton>(133);
        builder.AddComponentParameter(134, "CssClass", "e-outline btn-with-icon");
        builder.AddComponentParameter(135, "Disabled", _busy);
        builder.AddComponentParameter(136, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportTemplateAsync));
        builder.AddAttribute(137, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Icon>(138);
            content.AddComponentParameter(139, "Name", "download");
            content.AddComponentParameter(140, "Size", 20);
            content.CloseComponent();
            content.AddContent(141, "Mustertabelle herunterladen");
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Nested component for the error-report switch. It renders nothing when no ErrorReporter
        // is registered.
        builder.OpenComponent<ErrorReportSettings>(142);
        builder.CloseComponent();

        builder.CloseElement();
    }
}
