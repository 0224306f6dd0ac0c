/*
 * Tests for the client error reporter as the app wires it up. AddErrorReporting runs over a
 * service collection with in-memory device settings, an in-memory report store, an optional clock
 * the test moves, and LocalEndpoint as the collector. Reports reach the server through FlushAsync
 * or through the reporter's own sending. Tests read posted batches with NextAsync, or check Idle
 * to prove nothing was posted. The restart tests share settings or the store between two service
 * providers.
 */
using Dalrerix.Core.Diagnostics;
using Dalrerix.Shared.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Dalrerix.Tests.Server;

public class ErrorReporterTests
{
    /// <summary>
    /// Settings backed by a dictionary; reading a missing key yields null.
    /// </summary>
    private sealed class Settings : Dictionary<string, string>, IDeviceSettings
    {
        public Task<string?> GetAsync(string key) => Task.FromResult(this.GetValueOrDefault(key));

        public Task SetAsync(string key, string value)
        {
            this[key] = value;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Save replaces the kept list with a copy. TakeAll hands the list over and starts a new one,
    /// so each entry is taken once.
    /// </summary>
    private sealed class Store : IErrorReportStore
    {
        private List<ClientLogEntry> kept = [];

        public void Save(IReadOnlyList<ClientLogEntry> entries) => kept = [.. entries];

        public IReadOnlyList<ClientLogEntry> TakeAll()
        {
            List<ClientLogEntry> taken = kept;
            kept = [];
            return taken;
        }
    }

    /// <summary>
    /// The time is whatever Now holds, starting at the real UTC time, and the test moves it
    /// forward.
    /// </summary>
    private sealed class Clock : TimeProvider
    {
        public DateTimeOffset Now { get; set; } = DateTimeOffset.UtcNow;

        public override DateTimeOffset GetUtcNow() => Now;
    }

    // As MauiProgram joins it: AddErrorReporting with a server address, the device and its settings.
    private static ServiceProvider Services(Uri server, IDeviceSettings settings, IErrorReportStore? store = null,
                                            TimeProvider? time = null)
    {
        // The clock is registered only when one is given. The repeat test passes one and expects
        // the reporter to read the time from it.
        IServiceCollection services = new ServiceCollection().AddLogging();
        if (time is not null) services.AddSingleton(time);
        // The device description is fixed: Android, app version '1.4.0+17', OS '14' and a model
        // name.
        return services.AddErrorReporting(server, () => new ClientDescription("Android", "1.4.0+17", "14", "Google Pixel 8"),
                                          settings, store).BuildServiceProvider();
    }

    [Fact]
    public async Task Logged_error_and_the_crash_kept_from_last_run_reach_the_server()
    {
        var store = new Store();
        // Nothing listens at this address, so the crash cannot be sent. The next provider is
        // expected to find it in the shared store.
        using (ServiceProvider crashed = Services(LocalEndpoint.Unreachable(), new Settings(), store))
            crashed.GetRequiredService<ErrorReporter>().ReportCrash(new InvalidOperationException("Absturz"));

        await using LocalEndpoint server = await LocalEndpoint.StartAsync();
        var settings = new Settings();
        using ServiceProvider services = Services(server.Address, settings, store);
        var reporter = services.GetRequiredService<ErrorReporter>();
        // After Start the reporter sends by itself: there is no FlushAsync here, so NextAsync
        // waits for that send, which carries the stored crash and the logged warning.
        reporter.Start();
        reporter.Page = "/readings";
        // A warning with an exception, logged through the normal logger factory, becomes an entry
        // tagged with the current page.
        services.GetRequiredService<ILoggerFactory>().CreateLogger("Dalrerix.Shared.Pages.Readings")
            .LogWarning(new IOException("Datei gesperrt"), "Speichern fehlgeschlagen");

        ClientLogRequest request = await server.NextAsync();

        Assert.Equal(("Android", "1.4.0+17"), (request.Client.Platform, request.Client.AppVersion));
        // The installation id sent is the one the reporter stored in the settings under
        // InstallationKey.
        Assert.Equal(settings[ErrorReporter.InstallationKey], request.Client.InstallationId);
        // Single by category: Start() also listens for unobserved task failures of other tests.
        ClientLogEntry crash = Assert.Single(request.Entries, e => e.Category == "Crash");
        Assert.Equal((ClientLogLevel.Critical, "Absturz"), (crash.Level, crash.Message));
        ClientLogEntry logged = Assert.Single(request.Entries, e => e.Category == "Dalrerix.Shared.Pages.Readings");
        Assert.Equal((ClientLogLevel.Warning, "Speichern fehlgeschlagen", "/readings"), (logged.Level, logged.Message, logged.Page));
        Assert.Equal("System.IO.IOException", logged.ExceptionType);
    }

    /// <summary>
    /// After 404 or 302, FlushAsync is expected to return true and no later report is posted. After
    /// 503 it returns false, the batch is kept, and it goes out with the next entry.
    /// </summary>
    [Theory]
    [InlineData(404, true)]  // collector gone
    [InlineData(302, true)]  // redirected: not followed, stops as well
    [InlineData(503, false)] // collector down: kept for later
    public async Task Server_answer_stops_reporting_or_keeps_the_batch(int status, bool stops)
    {
        await using LocalEndpoint server = await LocalEndpoint.StartAsync();
        // The first answer uses the status under test. Once the first batch has arrived the server
        // answers 204.
        server.Status = status;
        using ServiceProvider services = Services(server.Address, new Settings());
        var reporter = services.GetRequiredService<ErrorReporter>();
        reporter.Report(ClientLogLevel.Error, "Dalrerix.Test", "Erster Fehler");

        Assert.Equal(stops, await reporter.FlushAsync());
        // Reading the first batch empties the channel, so Idle and the next NextAsync see only
        // what follows.
        await server.NextAsync();
        server.Status = 204;
        reporter.Report(ClientLogLevel.Error, "Dalrerix.Test", "Zweiter Fehler");
        Assert.True(await reporter.FlushAsync());

        // After 503 both messages arrive in one batch, oldest first.
        if (stops)
            Assert.True(server.Idle);
        else
            Assert.Equal(["Erster Fehler", "Zweiter Fehler"], (await server.NextAsync()).Entries.Select(e => e.Message));
    }

    [Fact]
    public async Task Repeat_within_ten_minutes_is_counted_and_sent_with_the_next_one()
    {
        await using LocalEndpoint server = await LocalEndpoint.StartAsync();
        var clock = new Clock();
        using ServiceProvider services = Services(server.Address, new Settings(), time: clock);
        var reporter = services.GetRequiredService<ErrorReporter>();

        // A second report nine minutes later whose first line matches is not sent as its own
        // entry. The first flush carries one entry with Count 1.
        reporter.Report(ClientLogLevel.Error, "Dalrerix.Test", "Wieder kaputt");
        clock.Now += TimeSpan.FromMinutes(9);
        reporter.Report(ClientLogLevel.Error, "Dalrerix.Test", "Wieder kaputt\nin der zweiten Zeile anders");
        await reporter.FlushAsync();
        Assert.Equal(1, Assert.Single((await server.NextAsync()).Entries).Count);

        // Eleven minutes after the first report the same message goes out again. Its Count of 2
        // includes the held repeat.
        clock.Now += TimeSpan.FromMinutes(2);
        reporter.Report(ClientLogLevel.Error, "Dalrerix.Test", "Wieder kaputt");
        await reporter.FlushAsync();
        Assert.Equal(2, Assert.Single((await server.NextAsync()).Entries).Count);
    }

    [Fact]
    public async Task Switched_off_it_sends_nothing_also_after_a_restart()
    {
        await using LocalEndpoint server = await LocalEndpoint.StartAsync();
        var settings = new Settings();
        // Switching off is written to the shared settings, so a new provider over the same
        // settings starts switched off.
        using (ServiceProvider before = Services(server.Address, settings))
            await before.GetRequiredService<ErrorReporter>().SetEnabledAsync(false);

        using ServiceProvider services = Services(server.Address, settings);
        var reporter = services.GetRequiredService<ErrorReporter>();
        Assert.False(await reporter.IsEnabledAsync());
        reporter.Report(ClientLogLevel.Error, "Dalrerix.Test", "Nicht senden");

        // While switched off, FlushAsync returns true and nothing is posted.
        Assert.True(await reporter.FlushAsync());
        Assert.True(server.Idle);
    }

    /// <summary>
    /// In Microsoft.AspNetCore.Components a warning is below the bar and an error passes.
    /// System.Net.Http.HttpClient is refused even at Critical.
    /// </summary>
    [Theory]
    [InlineData("Microsoft.AspNetCore.Components", LogLevel.Warning, false)]
    [InlineData("Microsoft.AspNetCore.Components", LogLevel.Error, true)]
    [InlineData("System.Net.Http.HttpClient", LogLevel.Critical, false)] // its own sending must not report itself
    public void Logger_passes_on_what_is_worth_reporting(string category, LogLevel level, bool reported)
    {
        using ServiceProvider services = Services(new Uri("http://127.0.0.1/"), new Settings());

        // The address given is never contacted; only the level filter of the single
        // ErrorReportingLoggerProvider is checked.
        ILogger logger = services.GetServices<ILoggerProvider>().OfType<ErrorReportingLoggerProvider>().Single()
            .CreateLogger(category);

        Assert.Equal(reported, logger.IsEnabled(level));
    }
}
