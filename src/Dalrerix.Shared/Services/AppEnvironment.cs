/*
 * Derives, from the running build's platform, a German display name and the key under which the
 * update server lists that platform's download.
 */
using Dalrerix.Core.Versioning;

namespace Dalrerix.Shared.Services;

/// <summary>
/// Identifiziert die aktuell laufende Build-Variante: welche Version und auf welcher
/// Plattform.
/// </summary>
public sealed record AppEnvironment(AppVersionInfo Version, AppPlatform Platform)
{
    public string PlatformName => Platform switch
    {
        AppPlatform.Web     => "Web-App",
        AppPlatform.Android => "Android-App",
        AppPlatform.Windows => "Windows-App",
        _                   => "App"
    };

    /// <summary>
    /// Web and any unlisted platform yield null, so UpdateService.CheckAsync returns up to date
    /// without asking the server.
    /// </summary>
    public string? DownloadKey => Platform switch
    {
        AppPlatform.Android => AppPlatforms.Android,
        AppPlatform.Windows => AppPlatforms.Windows,
        _                   => null
    };
}
