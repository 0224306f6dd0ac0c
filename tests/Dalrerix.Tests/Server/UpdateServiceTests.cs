/*
 * Tests of UpdateService against a local endpoint whose api/version answer each test sets. The
 * installed app is version 1.4.0, build 17, on a chosen platform. A Launcher records the address
 * it is asked to open.
 */
using Dalrerix.Core.Versioning;
using Dalrerix.Shared.Services;

namespace Dalrerix.Tests.Server;

public class UpdateServiceTests
{
    /// <summary>
    /// Keeps the last address it was asked to open and launches nothing.
    /// </summary>
    private sealed class Launcher : IExternalLauncher
    {
        public Uri? Opened { get; private set; }

        public Task OpenAsync(Uri uri)
        {
            Opened = uri;
            return Task.CompletedTask;
        }
    }

    private static UpdateService Updates(Uri server, AppPlatform platform, Launcher launcher) =>
        new(new AppEnvironment(AppVersionInfo.Create("1.4.0", 17), platform), server, launcher);

    /// <summary>
    /// A release that offers only an Android package, downloads/Dalrerix.apk on the endpoint, with
    /// a size of 52,428,800 bytes (50 MiB).
    /// </summary>
    private static VersionResponse Release(string version, int build, Uri server) =>
        new(version, build, new AvailableApps(version, build, new Dictionary<string, AvailableApp>
        {
            [AppPlatforms.Android] = new(new Uri(server, "downloads/Dalrerix.apk").ToString(), 52_428_800),
        }));

    [Fact]
    public async Task Newer_release_is_offered_and_Aktualisieren_opens_its_download()
    {
        await using LocalEndpoint server = await LocalEndpoint.StartAsync();
        server.Release = Release("2.0.0", 42, server.Address);
        var launcher = new Launcher();
        UpdateService updates = Updates(server.Address, AppPlatform.Android, launcher);

        UpdateCheckResult result = await updates.CheckAsync();

        // The newer release becomes an AvailableUpdate with its parsed version, build and size.
        // Opening it passes the download address to the launcher.
        AvailableUpdate update = Assert.IsType<AvailableUpdate>(result.Update);
        Assert.Equal((new Version(2, 0, 0), 42), (update.Version.Version, update.Version.Build));
        Assert.Equal(52_428_800, update.Size);
        await updates.OpenDownloadAsync(update);
        Assert.Equal(new Uri(server.Address, "downloads/Dalrerix.apk"), launcher.Opened);
    }

    /// <summary>
    /// Both an equal release and a newer one without a package for the platform count as up to
    /// date.
    /// </summary>
    [Theory]
    [InlineData("1.4.0", 17, AppPlatform.Android)] // the installed release
    [InlineData("2.0.0", 42, AppPlatform.Windows)] // newer, but nothing to download for Windows
    public async Task Without_a_newer_download_for_this_platform_it_is_up_to_date(
        string version, int build, AppPlatform platform)
    {
        await using LocalEndpoint server = await LocalEndpoint.StartAsync();
        server.Release = Release(version, build, server.Address);

        UpdateCheckResult result = await Updates(server.Address, platform, new Launcher()).CheckAsync();

        Assert.True(result.IsUpToDate);
    }

    [Fact]
    public async Task Unreachable_server_is_reported_in_German()
    {
        UpdateCheckResult result =
            await Updates(LocalEndpoint.Unreachable(), AppPlatform.Android, new Launcher()).CheckAsync();

        Assert.Null(result.Update);
        // The error names only the host, without scheme or port.
        Assert.Equal("Der Update-Server 127.0.0.1 ist nicht erreichbar.", result.Error);
    }
}
