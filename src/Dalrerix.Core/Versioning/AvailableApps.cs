/*
 * Records for a version reply: version, build and the downloads keyed by string, each with its URL
 * and size.
 */
using System.Text.Json.Serialization;

namespace Dalrerix.Core.Versioning;

public sealed record VersionResponse(string Version, int Build, AvailableApps Apps);

public sealed record AvailableApps(
    string Version,
    int Build,
    IReadOnlyDictionary<string, AvailableApp> Downloads)
{
    /// <summary>
    /// Built from Version and Build on each access; JsonIgnore keeps it out of the JSON.
    /// </summary>
    [JsonIgnore]
    public AppVersionInfo AppVersion => AppVersionInfo.Create(Version, Build);
}

public sealed record AvailableApp(string Url, long Size);
