using Dalrerix.Shared.Services;

namespace Dalrerix.Maui.Services;

/// <summary>Opens addresses outside the app, e.g. a download in the browser.</summary>
public sealed class MauiExternalLauncher : IExternalLauncher
{
    /// <summary>
    /// Opens with the system's default handler, e.g. the browser for web addresses.
    /// </summary>
    public Task OpenAsync(Uri uri) => Launcher.OpenAsync(uri);
}
