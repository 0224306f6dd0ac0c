/*
 * Shows the dialog's version, update-check and app-download state, using services that may be
 * absent, since they are resolved with GetService and so may be null. Show resets the last result
 * and, the first time, asks the browser for the client platform to pick a recommended download.
 * CheckAsync runs the update check; when it finds an update, it hides the dialog and passes the
 * update to OnUpdateFound.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Dalrerix.Core.Versioning;
using Dalrerix.Shared.Services;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Popups;

namespace Dalrerix.Shared.Components;

/// <summary>
/// Über Dalrerix: Version, Update-Suche und die Downloads der Apps.
/// </summary>
public partial class AboutDialog : ComponentBase
{
    private bool _visible;
    private bool _checking;
    private UpdateCheckResult? _result;

    /// <summary>
    /// CheckAsync treats this as non-null, so it should only run when UpdateService is registered.
    /// </summary>
    private UpdateService? _updates;
    private IAppDownloads? _downloads;
    private string? _recommended;

    protected override void OnInitialized()
    {
        _updates = Services.GetService(typeof(UpdateService)) as UpdateService;
        _downloads = Services.GetService(typeof(IAppDownloads)) as IAppDownloads;
    }

    /// <summary>
    /// Wird gemeldet, wenn die Suche ein Update findet; der Dialog schließt sich dabei.
    /// </summary>
    [Parameter]
    public EventCallback<AvailableUpdate> OnUpdateFound { get; set; }

    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private AppEnvironment App { get; set; } = null!;

    public void Show()
    {
        _result = null;
        _visible = true;
        StateHasChanged();

        // Null means detection has not yet finished; empty string means it finished without a
        // recommendation, so it does not run again.
        if (_downloads != null && _recommended == null)
            DetectPlatformAsync();
    }

    private async Task DetectPlatformAsync()
    {
        try
        {
            var info = await JS.InvokeAsync<ClientInfo>("dalrerix.clientPlatform");
            _recommended = ClientPlatformDetector.AppKey(ClientPlatformDetector.Detect(info.Platform, info.UserAgent)) ?? "";
            // Detection completes after Show has rendered, so the dialog re-renders on the
            // renderer's context.
            await InvokeAsync(StateHasChanged);
        }
        catch (JSException)
        {
            _recommended = "";
        }
    }

    private sealed record ClientInfo(string Platform, string UserAgent);

    private async Task CheckAsync()
    {
        _checking = true;
        _result = await _updates!.CheckAsync();
        _checking = false;

        if (_result.Update is { } update)
        {
            _visible = false;
            await OnUpdateFound.InvokeAsync(update);
        }
    }

    /// <summary>
    /// Any other key is shown as it stands.
    /// </summary>
    private static string PlatformLabel(string platform) => platform switch
    {
        "android" => "Android-App (APK)",
        "windows" => "Windows-App (ZIP)",
        _ => platform,
    };

    /// <summary>
    /// Divides by 1048576 (1024 × 1024), so 5242880 bytes gives 5 at one decimal place.
    /// </summary>
    public static string Megabytes(long bytes) => $"{Format.Number(bytes / 1048576m, 1)} MB";
}
