namespace Dalrerix.Core.Versioning;

/// <summary>Erkennt aus Plattform und User-Agent des Browsers, welche App zum Gerät passt.</summary>
public static class ClientPlatformDetector
{
    public static ClientPlatform Detect(string? platform, string? userAgent)
    {
        var text = $"{platform} {userAgent}";
        bool Has(string part) => text.Contains(part, StringComparison.OrdinalIgnoreCase);

        // The first match wins, so the order of checks decides when the text holds tokens of
        // several platforms.
        if (Has("Android")) return ClientPlatform.Android;
        if (Has("iPhone") || Has("iPad") || Has("iPod")) return ClientPlatform.Ios;
        if (Has("Windows") || Has("Win32") || Has("Win64")) return ClientPlatform.Windows;
        return ClientPlatform.Other;
    }

    /// <summary>Schlüssel der App in <see cref="AppPlatforms"/>, oder null ohne passende App.</summary>
    public static string? AppKey(ClientPlatform platform) => platform switch
    {
        ClientPlatform.Android => AppPlatforms.Android,
        ClientPlatform.Windows => AppPlatforms.Windows,
        _ => null,
    };
}
