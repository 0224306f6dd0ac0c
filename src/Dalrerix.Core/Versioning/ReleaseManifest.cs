namespace Dalrerix.Core.Versioning;

/// <summary>Eine Freigabe: ihre Version und je Plattform-Schlüssel (<see cref="AppPlatforms"/>) die Datei.</summary>
public sealed record ReleaseManifest(AppVersionInfo AppVersion, IReadOnlyDictionary<string, ReleaseFile> Files);

/// <summary>Dateiname und Größe in Bytes einer Installationsdatei.</summary>
public sealed record ReleaseFile(string File, long Size);
