namespace Dalrerix.Shared.Services;

using Dalrerix.Core.Versioning;

/// <summary>
/// Current is nullable; callers must handle a platform without a release.
/// </summary>
public interface IAppDownloads
{
    /// <summary>Freigabe der Plattform, auf der die App gerade läuft.</summary>
    ReleaseManifest? Current { get; }
}
