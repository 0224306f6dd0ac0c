// Stand-in for .NET MAUI's Launcher: prints the address to open on standard output.
namespace Microsoft.Maui.ApplicationModel;

public static class Launcher
{
    public static Task<bool> OpenAsync(Uri uri)
    {
        Console.WriteLine($"Öffnen: {uri}");
        return Task.FromResult(true);
    }
}
