using System.Reflection;

namespace Dalrerix.Core.Versioning;

/// <summary>
/// Version und Build-Nummer einer App. Ein lokaler Build hat keine Build-Nummer (0) und ist kein Release-Build.
/// </summary>
public sealed record AppVersionInfo(Version Version, int Build)
{
    public bool IsReleaseBuild => Build > 0;

    /// <summary>Liest die Version aus der InformationalVersion der Assembly, z. B. "1.2.3+45" (45 = Build).</summary>
    public static AppVersionInfo FromAssembly(Assembly assembly)
    {
        var text = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            ?? assembly.GetName().Version?.ToString(3) ?? "0.0.0";
        var parts = text.Split('+', 2);
        // "1.2.3+45" gives 1.2.3 and build 45. A non-numeric suffix gives build 0, i.e. not a
        // release build.
        return Create(parts[0], parts.Length > 1 && int.TryParse(parts[1], out var build) ? build : 0);
    }

    public static AppVersionInfo Create(string version, int build)
    {
        // Prerelease suffix dropped: "1.2.3-beta" gives 1.2.3. Unparsable text gives 0.0.0. "1.2"
        // has Build -1, clamped so it equals "1.2.0".
        var parsed = Version.TryParse(version.Split('-', 2)[0], out var v) ? v : new Version(0, 0);
        return new(new Version(parsed.Major, parsed.Minor, Math.Max(parsed.Build, 0)), Math.Max(build, 0));
    }

    /// <summary>
    /// The version decides first; the build number only breaks ties.
    /// </summary>
    public bool IsNewerThan(AppVersionInfo other) =>
        Version != other.Version ? Version > other.Version : Build > other.Build;

    public override string ToString() =>
        IsReleaseBuild ? $"{Version.ToString(3)} (Build {Build})" : Version.ToString(3);
}
