namespace Dalrerix.Shared.Services;

/// <summary>
/// Plattform, auf der die App läuft.
/// </summary>
public enum AppPlatform
{
    Web,
    Android,
    Windows,
    /// <summary>
    /// Other covers every platform not listed above.
    /// </summary>
    Other,
}
