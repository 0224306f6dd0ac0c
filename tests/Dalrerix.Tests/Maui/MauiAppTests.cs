/*
 * Tests of the MAUI app's startup and of the MauiHost process, run with HOME set to a fresh
 * temporary directory. The constructor changes the environment variables and Dispose restores the
 * saved values, so each test starts from an empty home. The startup tests call
 * MauiProgram.CreateMauiApp and then inspect the database file, the window and the container. The
 * host test runs MauiHost.dll as a child process and queries it over HTTP.
 */
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using Dalrerix.Core.Data;
using Dalrerix.Core.Diagnostics;
using Dalrerix.Maui;
using Dalrerix.Maui.Services;
using Dalrerix.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;

namespace Dalrerix.Tests.Maui;

/// <summary>The app's start and the stand-in host, with the user's folders in a temporary HOME.</summary>
public sealed class MauiAppTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own home directory.
    /// </summary>
    private readonly string home = Directory.CreateTempSubdirectory("dalrerix-home").FullName;
    private readonly string? savedHome = Environment.GetEnvironmentVariable("HOME");
    private readonly string? savedData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

    public MauiAppTests()
    {
        Environment.SetEnvironmentVariable("HOME", home);
        // XDG_DATA_HOME is cleared because, when set, it takes precedence over HOME for the data
        // folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
    }

    public void Dispose()
    {
        // The values saved at construction are written back, which removes a variable that was
        // unset before.
        Environment.SetEnvironmentVariable("HOME", savedHome);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", savedData);
    }

    [Fact]
    public void Start_creates_the_database_and_opens_the_window_with_the_screens()
    {
        MauiApp app = MauiProgram.CreateMauiApp();

        // Startup switches the current culture to German.
        Assert.Equal("de-DE", CultureInfo.CurrentCulture.Name);
        Assert.True(File.Exists(Path.Combine(FileSystem.AppDataDirectory, "dalrerix.db")));
        // The database has every migration applied, so none is pending.
        using (AppDbContext db = app.Services.GetRequiredService<IDbContextFactory<AppDbContext>>().CreateDbContext())
            Assert.Empty(db.Database.GetPendingMigrations());

        // CreateWindow(null) yields the main window. Its page holds a BlazorWebView with exactly
        // one root component: Routes, mounted on '#app'.
        Window window = app.Services.GetRequiredService<IApplication>().CreateWindow(null);
        RootComponent root = Assert.Single(((BlazorWebView)window.Page.Content!).RootComponents);
        Assert.Equal(("Dalrerix", "#app", typeof(Routes)), (window.Title, root.Selector, root.ComponentType));

        // What the screens inject comes from the app's container.
        using IServiceScope scope = app.Services.CreateScope();
        // Every instance property, public or not, that carries [Inject] on any component type of
        // the shared assembly must resolve from a scope. GetRequiredService throws for a service
        // the app does not register.
        foreach (PropertyInfo property in typeof(Routes).Assembly.GetTypes()
                     .Where(type => typeof(IComponent).IsAssignableFrom(type))
                     .SelectMany(type => type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                     .Where(property => property.IsDefined(typeof(InjectAttribute))))
            scope.ServiceProvider.GetRequiredService(property.PropertyType);
    }

    [Fact]
    public void Start_adopts_the_database_of_PvPayback()
    {
        // The legacy database sits two levels above the app data directory, in a sibling app
        // folder with a Data subfolder. Only its user_version is set, as a mark to look for after
        // adoption.
        string legacy = Path.Combine(Directory.GetParent(FileSystem.AppDataDirectory)!.Parent!.FullName,
            "PvPayback", "Data", "pvpayback.db");
        Directory.CreateDirectory(Path.GetDirectoryName(legacy)!);
        Execute(legacy, "PRAGMA user_version = 7");

        MauiProgram.CreateMauiApp();

        // After startup the legacy file is gone, and the app database carries user_version 7, so
        // it is the adopted file and not a new one.
        Assert.False(File.Exists(legacy));
        Assert.Equal(7L, Execute(Path.Combine(FileSystem.AppDataDirectory, "dalrerix.db"), "PRAGMA user_version"));
    }

    [Fact]
    public void FileErrorReportStore_keeps_the_entries_until_they_are_taken()
    {
        // An entry with count 2 and a page is saved by one store and read back by a new instance,
        // as after a restart.
        ClientLogEntry entry = new(DateTimeOffset.UnixEpoch, ClientLogLevel.Critical, "Crash", "Absturz", "System.Exception", "Stack", "/readings", 2);
        new FileErrorReportStore().Save([entry]);

        FileErrorReportStore nextStart = new();
        // TakeAll returns the saved entries once and empties the store.
        Assert.Equal([entry], nextStart.TakeAll());
        Assert.Empty(nextStart.TakeAll());
    }

    [Fact]
    public async Task Host_serves_the_host_page_and_the_root_component_script()
    {
        // Port 0 lets the host pick a free port. Standard output is redirected so the address the
        // host prints can be read.
        ProcessStartInfo start = new("dotnet", [Path.Combine(AppContext.BaseDirectory, "MauiHost.dll"), "--urls", "http://127.0.0.1:0"]) { RedirectStandardOutput = true };
        using Process host = Process.Start(start)!;
        try
        {
            string? line;
            // Lines are read until one starts with 'Dalrerix: ', waiting at most a minute for each
            // line. A null line means the process has exited.
            do line = await host.StandardOutput.ReadLineAsync().WaitAsync(TimeSpan.FromMinutes(1))
                ?? throw new InvalidOperationException("Host beendet.");
            while (!line.StartsWith("Dalrerix: ", StringComparison.Ordinal));
            using HttpClient http = new() { BaseAddress = new Uri(line["Dalrerix: ".Length..]) };

            // The 'readings' route serves the host page with the app element. The webview script
            // adds the root component to '#app', and the server script is also served.
            Assert.Contains("<div id=\"app\">", await http.GetStringAsync("readings"));
            Assert.Contains("Blazor.rootComponents.add(document.querySelector(\"#app\")", await http.GetStringAsync("_framework/blazor.webview.js"));
            (await http.GetAsync("_framework/blazor.server.js")).EnsureSuccessStatusCode();
        }
        finally
        {
            // The host is killed whether the assertions pass or fail, so no process outlives the
            // test.
            host.Kill();
        }
    }

    /// <summary>
    /// Runs one statement and returns the first column of the first row. Pooling is off, so the
    /// connection really closes on dispose and the app can then take the file over.
    /// </summary>
    private static object? Execute(string database, string sql)
    {
        using SqliteConnection connection = new($"Data Source={database};Pooling=False");
        connection.Open();
        using SqliteCommand command = connection.CreateCommand();
        command.CommandText = sql;
        return command.ExecuteScalar();
    }
}
