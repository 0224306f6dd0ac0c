/*
 * Client platform values, with lowercase string keys for Android and Windows only.
 */
namespace Dalrerix.Core.Versioning;

/// <summary>Known client platform keys.</summary>
public enum ClientPlatform
{
    Other,

    Android,
    Windows,

    Ios
}

public static class AppPlatforms
{
    public const string Android = "android";

    public const string Windows = "windows";
}
