using System.Reflection;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.LifecycleEvents;

using Dalrerix.Core;
using Dalrerix.Maui.Services;
using Dalrerix.Shared.Diagnostics;
using Dalrerix.Shared.Services;

using Syncfusion.Blazor;
using Syncfusion.Licensing;

namespace Dalrerix.Maui;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        // The culture is overridden on purpose: the app is meant for a
        // German-speaking audience, while the .NET default culture follows the
        // device language — which on an English device is English.
        var culture = new System.Globalization.CultureInfo("de-DE");
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
        System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = culture;
        System.Globalization.CultureInfo.CurrentCulture = culture;
        System.Globalization.CultureInfo.CurrentUICulture = culture;

        // Registered before anything else.
        RegisterSyncfusionLicense();

        var builder = MauiApp.CreateBuilder();

        builder.UseMauiApp<Dalrerix.Maui.App>();

#if WINDOWS
        builder.ConfigureLifecycleEvents(events =>
        {
            events.AddWindows(windows => windows.OnLaunched((application, _) =>
                application.UnhandledException += (_, e) =>
                    IPlatformApplication.Current?.Services.GetService<ErrorReporter>()
                        ?.ReportCrash(e.Exception)));
        });
#endif

        builder.Services.AddMauiBlazorWebView();
        builder.Services.AddSyncfusionBlazor();

        string databasePath = Path.Combine(FileSystem.AppDataDirectory, "dalrerix.db");
        AdoptLegacyDatabase(databasePath);
        builder.Services.AddDalrerixCore(databasePath);
        builder.Services.AddDalrerixUi();
        builder.Services.AddSingleton<IFileSaveService, MauiFileSaveService>();

        var environment = new AppEnvironment(
            Core.Versioning.AppVersionInfo.FromAssembly(typeof(MauiProgram).Assembly),
            CurrentPlatform());
        builder.Services.AddSingleton(environment);

        string? updateServerUrl = Metadata("UpdateServerUrl");
        if (updateServerUrl is not null && Uri.TryCreate(updateServerUrl, UriKind.Absolute, out Uri? serverUrl))
        {
            builder.Services.AddSingleton(new UpdateService(environment, serverUrl,
                new MauiExternalLauncher()));
        }

        string? diagnosticsServerUrl = Metadata("DiagnosticsServerUrl");
        if (diagnosticsServerUrl is not null &&
            Uri.TryCreate(diagnosticsServerUrl, UriKind.Absolute, out Uri? reportUrl))
        {
            builder.Services.AddErrorReporting(reportUrl, () => DescribeDevice(environment),
                new MauiDeviceSettings(), new FileErrorReportStore());
        }

        MauiApp app = builder.Build();
        app.Services.GetService<ErrorReporter>()?.Start();
        app.Services.InitializeDalrerixDatabase();
        return app;
    }

    /// <summary>
    /// Moves the database out of the old PvPayback folder the first time the
    /// renamed app starts, so the data survives the rename.
    /// </summary>
    private static void AdoptLegacyDatabase(string databasePath)
    {
        if (File.Exists(databasePath))
        {
            return;
        }

        string folder = Path.GetDirectoryName(databasePath)!;
        var candidates = new List<string> { Path.Combine(folder, "pvpayback.db") };

        DirectoryInfo? dataRoot = Directory.GetParent(folder)?.Parent;
        if (dataRoot is not null)
        {
            candidates.Add(Path.Combine(dataRoot.FullName, "PvPayback",
                Path.GetFileName(folder), "pvpayback.db"));
        }

        string? legacy = candidates.FirstOrDefault(File.Exists);
        if (legacy is null)
        {
            return;
        }

        Directory.CreateDirectory(folder);
        foreach (string suffix in new[] { "-wal", "-shm", "-journal", "" })
        {
            if (File.Exists(legacy + suffix))
            {
                File.Move(legacy + suffix, databasePath + suffix);
            }
        }
    }

    /// <summary>
    /// Registers the Syncfusion license. The key is handed over as an `<c>SyncfusionLicenseKey</c>`
    /// assembly metadata attribute at build time and stays out of the source tree.
    /// </summary>
    private static void RegisterSyncfusionLicense()
    {
        string? key = Metadata("SyncfusionLicenseKey");
        if (key is not null)
        {
            SyncfusionLicenseProvider.RegisterLicense(key);
        }
    }

    /// <summary>The value of an assembly metadata entry, or null when there is none.</summary>
    private static string? Metadata(string key) =>
        typeof(MauiProgram).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => a.Key == key)?.Value is { Length: > 0 } value ? value : null;

    /// <summary>Who is reporting, as the diagnostics server expects to see it.</summary>
    private static ClientDescription DescribeDevice(AppEnvironment environment)
    {
        IDeviceInfo device = DeviceInfo.Current;
        return new ClientDescription(
            Platform: device.Platform == DevicePlatform.Android ? "Android"
                : device.Platform == DevicePlatform.WinUI ? "Windows"
                : device.Platform == DevicePlatform.iOS ? "iOS"
                : device.Platform == DevicePlatform.MacCatalyst ? "macOS"
                : device.Platform.ToString(),
            AppVersion: $"{environment.Version.Version.ToString(3)}+{environment.Version.Build}",
            OsVersion: device.VersionString,
            Device: $"{device.Manufacturer} {device.Model}".Trim());
    }

    /// <summary>The platform without a reference to an operating system type.</summary>
    private static AppPlatform CurrentPlatform() =>
        DeviceInfo.Platform == DevicePlatform.Android ? AppPlatform.Android
            : DeviceInfo.Platform == DevicePlatform.WinUI ? AppPlatform.Windows
            : AppPlatform.Other;
}
