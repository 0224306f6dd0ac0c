using System.Net.Http.Json;
using Dalrerix.Core.Versioning;

namespace Dalrerix.Shared.Services;

/// <summary>
/// Ergebnis einer Prüfung gegen den Update-Server.
/// </summary>
public sealed record AvailableUpdate(AppVersionInfo Version, Uri DownloadUrl, long Size);

public sealed record UpdateCheckResult(AvailableUpdate? Update, string? Error)
{
    /// <summary>
    /// A failed check has an Error, so it never counts as up to date.
    /// </summary>
    public bool IsUpToDate => Update is null && Error is null;
}

/// <summary>
/// Fragt den Update-Server nach der Version, vergleicht sie mit der eigenen und liefert
/// den Download-Link für die Plattform nach <see cref="AppEnvironment.DownloadKey"/>.
/// Im Web gibt es keinen Download.
/// </summary>
public sealed class UpdateService
{
    // Den Server nicht bis zu 100 s warten lassen: ohne Netz muss die Prüfung sofort
    // als Netzfehler zurückkommen.
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };

    public UpdateService(AppEnvironment environment, Uri serverUrl, IExternalLauncher launcher)
    {
        _environment = environment;
        _serverUrl = serverUrl;
        _launcher = launcher;
    }

    private readonly AppEnvironment _environment;
    private readonly Uri _serverUrl;
    private readonly IExternalLauncher _launcher;

    public AppEnvironment Environment => _environment;

    public async Task<UpdateCheckResult> CheckAsync(CancellationToken cancellationToken = default)
    {
        string? key = _environment.DownloadKey;
        if (key is null)
        {
            // Web-App: keine Downloads.
            return new(Update: null, Error: null);
        }

        try
        {
            AvailableApps? apps = (await Http.GetFromJsonAsync<VersionResponse>(new Uri(_serverUrl, "api/version"), cancellationToken))?.Apps;

            // No answer, or no entry for this platform, is treated as up to date, not as an error.
            if (apps is null || !apps.Downloads.TryGetValue(key, out AvailableApp? download))
            {
                return new(Update: null, Error: null);
            }

            // Only a strictly newer server version yields an update; an equal or older one means
            // up to date.
            return apps.AppVersion.IsNewerThan(_environment.Version)
                ? new(new AvailableUpdate(apps.AppVersion, new Uri(download.Url), download.Size), Error: null)
                : new(Update: null, Error: null);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or
                                       System.Text.Json.JsonException or NotSupportedException or UriFormatException)
        {
            // The 10 s timeout, bad JSON and a malformed download URL all end here with one
            // message; other exceptions propagate.
            return new(Update: null, Error: $"Der Update-Server {_serverUrl.Host} ist nicht erreichbar.");
        }
    }

    /// <summary>
    /// Öffnet den Download des Updates.
    /// </summary>
    public Task OpenDownloadAsync(AvailableUpdate update)
    {
        return _launcher.OpenAsync(update.DownloadUrl);
    }
}
