// Stand-in for .NET MAUI's FileSystem and Preferences: folders under this user's local application
// data (Dalrerix/Data, Dalrerix/Cache); preferences in a JSON file in the data folder.
using System.Text.Json;

namespace Microsoft.Maui.Storage;

public static class FileSystem
{
    public static string AppDataDirectory => Folder("Data");

    public static string CacheDirectory => Folder("Cache");

    private static string Folder(string name) => Directory.CreateDirectory(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
        "Dalrerix", name)).FullName;
}

public static class Preferences
{
    private static readonly Lock Gate = new();

    private static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.json");

    /// <summary>
    /// This stub has only string values and no shared-name overloads. MAUI's Preferences offers
    /// typed Get and Set overloads and an optional sharedName argument.
    /// </summary>
    public static string? Get(string key, string? defaultValue)
    {
        lock (Gate) return Read().GetValueOrDefault(key, defaultValue);
    }

    public static void Set(string key, string value)
    {
        lock (Gate)
        {
            Dictionary<string, string?> all = Read();
            all[key] = value;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
        }
    }

    private static Dictionary<string, string?> Read() => File.Exists(FilePath)
        ? JsonSerializer.Deserialize<Dictionary<string, string?>>(File.ReadAllText(FilePath)) ?? []
        : [];
}
