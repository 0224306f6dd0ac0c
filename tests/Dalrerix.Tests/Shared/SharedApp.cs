/*
 * Builds a bUnit test context wired like the app itself, with its SQLite database in a fresh
 * temporary directory for each instance. Core, UI and Syncfusion services are registered in the
 * constructor, and a FakeJs instance takes the place of the browser's IJSRuntime. Tests call
 * StartAsync before rendering so the database exists, optionally seeded with demo data first.
 * FakeJs records interop calls, keeps the bytes of saved files and answers theme queries from
 * Stored and SystemDark.
 */
using System.Globalization;
using System.Text.Json;
using Bunit;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Dalrerix.Core;
using Dalrerix.Core.Versioning;
using Dalrerix.Shared;
using Dalrerix.Shared.Services;
using Syncfusion.Blazor;

namespace Dalrerix.Tests.Shared;

/// <summary>
/// Die Oberfläche, wie die App sie zusammensetzt: AddDalrerixCore auf einer temporären Datenbank,
/// AddDalrerixUi, AddSyncfusionBlazor und eine AppEnvironment; das Skript spielt <see cref="FakeJs"/>.
/// </summary>
public abstract class SharedApp : BunitContext
{
    /// <summary>
    /// The Guid in the name gives every instance its own directory, so no two instances share a
    /// database file.
    /// </summary>
    private readonly string _directory = Path.Combine(Path.GetTempPath(), "dalrerix-shared-" + Guid.NewGuid().ToString("N"));

    protected SharedApp()
    {
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        Directory.CreateDirectory(_directory);
        Services.AddDalrerixCore(DatabasePath);
        Services.AddDalrerixUi();
        Services.AddSyncfusionBlazor();
        Services.AddSingleton(new AppEnvironment(new AppVersionInfo(new Version(1, 2, 3), 0), AppPlatform.Windows));
        Services.AddSingleton<IFileSaveService, BrowserFileSaveService>();
        // The Js property initializer has already run before this constructor body, so a live
        // FakeJs is registered here.
        Services.AddSingleton<IJSRuntime>(Js);
    }

    protected FakeJs Js { get; } = new();

    protected string DatabasePath => Path.Combine(_directory, "dalrerix.db");

    protected T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>Legt die Datenbank an; mit <paramref name="demo"/> gefüllt mit den Demo-Daten bis heute.</summary>
    protected async Task StartAsync(bool demo = false)
    {
        // Demo data is written to the file before database initialization runs on it.
        if (demo) await Dalrerix.Core.Demo.DemoData.WriteAsync(DatabasePath, DateTime.Today);
        Services.InitializeDalrerixDatabase();
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // Pooled connections can keep the database file open; clearing them first lets the
        // directory be deleted.
        SqliteConnection.ClearAllPools();
        Directory.Delete(_directory, recursive: true);
    }
}

/// <summary>Spielt wwwroot/js/dalrerix.js: merkt sich jeden Aufruf, hält den Hell/Dunkel-Modus wie localStorage.</summary>
public sealed class FakeJs : IJSRuntime
{
    public List<(string Identifier, object?[] Args)> Calls { get; } = [];
    public Dictionary<string, byte[]> Saved { get; } = [];
    public string Stored { get; set; } = "system";
    public bool SystemDark { get; set; }

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args)
    {
        Calls.Add((identifier, args ?? []));
        if (identifier == "dalrerixTheme.set") Stored = (string)args![0]!;
        // This matches by argument shape only, for any identifier; a stream that is not a
        // MemoryStream makes the cast throw, and a repeated name overwrites the earlier bytes.
        if (args is [string name, _, DotNetStreamReference file]) Saved[name] = ((MemoryStream)file.Stream).ToArray();
        // Every other identifier yields default(TValue), which is null for reference types.
        if (identifier is not ("dalrerixTheme.state" or "dalrerixTheme.set")) return ValueTask.FromResult(default(TValue)!);
        // Because && binds tighter than ||, "system" with SystemDark true gives isDark true, while
        // "light" gives false.
        var state = new { mode = Stored, isDark = Stored == "dark" || Stored == "system" && SystemDark };
        // Web options use camelCase, so the JSON round trip fills any TValue that has Mode and
        // IsDark properties.
        return ValueTask.FromResult(JsonSerializer.Deserialize<TValue>(JsonSerializer.Serialize(state), JsonSerializerOptions.Web)!);
    }

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args) =>
        InvokeAsync<TValue>(identifier, args);
}
