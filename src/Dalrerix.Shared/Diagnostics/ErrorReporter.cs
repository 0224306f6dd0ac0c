using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Dalrerix.Core.Diagnostics;

namespace Dalrerix.Shared.Diagnostics;

/// <summary>
/// Sends unexpected client-side failures to the Dalrerix server, together with the sender's
/// version and device.
/// Safe to call from anywhere, including threads no page is alive on: a report that cannot be sent
/// is kept and sent later, and a failure while sending is ignored - this exists to reveal
/// problems, so it must never be able to cause one.
/// </summary>
/// <remarks>
/// If the server answers 404 or 410, or redirects, reporting stops for as long as this instance
/// lives.
///
/// A page may set <see cref="Page"/> so a report says where it happened.
/// </remarks>
public sealed class ErrorReporter
{
    /// <summary>
    /// Report failures unless switched off. Stored as "on" or "off" in settings.
    /// </summary>
    public const bool EnabledByDefault = true;

    /// <summary>
    /// Settings key of the on/off switch. IsEnabledAsync treats any value other than "on" or "off",
    /// including none, as EnabledByDefault.
    /// </summary>
    public const string EnabledKey = "dalrerix.errorreports";

    /// <summary>Settings key of the installation identifier.</summary>
    public const string InstallationKey = "dalrerix.installation";

    /// <summary>Address of the collection endpoint, relative to the server address the client was
    /// given.</summary>
    public const string Endpoint = "api/diagnostics/client-logs";

    /// <summary>
    /// Bounds: 50 waiting entries (the oldest is dropped), 100 queued per instance, and 500
    /// remembered signatures before the list is cleared.
    /// </summary>
    private const int MaxQueued = 50;
    private const int MaxReportsPerSession = 100;
    private const int MaxSignatures = 500;
    /// <summary>
    /// The next batch follows 2 s after a successful send and 1 min after a failed one. Within 10
    /// min of a signature's last report, repeats are only counted.
    /// </summary>
    private static readonly TimeSpan SendDelay = TimeSpan.FromSeconds(2.0);
    private static readonly TimeSpan RetryDelay = TimeSpan.FromMinutes(1.0);
    private static readonly TimeSpan RepeatWindow = TimeSpan.FromMinutes(10.0);

    private readonly HttpClient http;
    private readonly Lazy<ClientDescription> client;
    private readonly TimeProvider time;
    private readonly IErrorReportStore store;
    private readonly IDeviceSettings settings;
    private readonly Lock gate = new();
    private readonly List<ClientLogEntry> queue = [];
    private readonly Dictionary<string, Seen> seen = [];
    private int reported;
    private bool? enabled;
    private bool stopped;
    private bool started;
    private string? installationId;
    /// <summary>
    /// At most one pending send. Read and written only under gate.
    /// </summary>
    private Task? sending;

    public ErrorReporter(HttpClient http, Func<ClientDescription> describe, TimeProvider time,
                         IErrorReportStore store, IDeviceSettings settings)
    {
        this.http = http;
        this.time = time;
        this.store = store;
        this.settings = settings;
        client = new Lazy<ClientDescription>(describe);
        SessionId = NewId();
    }

    /// <summary>Groups a user's reports into one visit, without identifying them any further.</summary>
    public string SessionId { get; }

    /// <summary>Where the user was when this failed - a page path. Null outside a page.</summary>
    public string? Page { get; set; }

    /// <summary>
    /// Starts listening for unhandled failures. Idempotent, because rendering the same page again
    /// must not report a failure several times.
    /// </summary>
    public void Start()
    {
        lock (gate)
        {
            // Only the flag is checked under the lock, and the flag makes the subscriptions below
            // run once. Both events are process-wide and are never unsubscribed here, so this
            // instance stays reachable for the rest of the process.
            if (started) return;
            started = true;
        }

        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

        try
        {
            // Entries saved by ReportCrash in an earlier run are queued again and pass the same
            // duplicate, per-session and enabled checks as new ones.
            foreach (ClientLogEntry entry in store.TakeAll())
                Enqueue(entry);
        }
        catch (Exception ex)
        {
            Trace(ex);
        }
    }

    /// <summary>Records a failure to be sent. Never throws.</summary>
    public void Report(ClientLogLevel level, string category, string message,
                       Exception? exception = null)
    {
        // Reporting is last-resort diagnostics: recording a failure must never become one.
        try
        {
            // Count starts at 1. Page is read now, so it names where the failure was reported, not
            // where the user is at send time.
            Enqueue(new ClientLogEntry(time.GetUtcNow(), level, category, message,
                                       exception?.GetType().FullName,
                                       exception?.ToString(), Page, 1));
        }
        catch (Exception ex)
        {
            Trace(ex);
        }
    }

    /// <summary>
    /// Also saves a copy of the queue to the store at once, since the delayed send will not run in
    /// a terminating process. A failing store is ignored.
    /// </summary>
    public void ReportCrash(Exception exception)
    {
        Report(ClientLogLevel.Critical, "Crash", exception.Message, exception);

        try
        {
            lock (gate) store.Save([.. queue]);
        }
        catch (Exception ex)
        {
            Trace(ex);
        }
    }

    public async Task<bool> IsEnabledAsync()
    {
        if (enabled.HasValue) return enabled.Value;

        enabled = await settings.GetAsync(EnabledKey) switch
        {
            "on" => true,
            "off" => false,
            _ => EnabledByDefault,
        };
        return enabled.Value;
    }

    /// <summary>
    /// Switching it off throws away anything waiting to be sent.
    /// </summary>
    public async Task SetEnabledAsync(bool value)
    {
        // The cache is set before the write, so Enqueue refuses new entries at once even if saving
        // the setting throws.
        enabled = value;
        await settings.SetAsync(EnabledKey, value ? "on" : "off");

        if (!value)
            lock (gate) queue.Clear();
    }

    /// <summary>
    /// A random identifier created on first use and kept in settings.
    /// </summary>
    public async Task<string> GetInstallationIdAsync()
    {
        if (installationId is not null) return installationId;

        string? stored = await settings.GetAsync(InstallationKey);
        if (string.IsNullOrWhiteSpace(stored))
        {
            stored = NewId();
            await settings.SetAsync(InstallationKey, stored);
        }
        installationId = stored;
        return stored;
    }

    /// <summary>Tries to send what is waiting. Returns false when the batch could not be sent and
    /// should be tried again later.</summary>
    public async Task<bool> FlushAsync(CancellationToken ct = default)
    {
        if (!await IsEnabledAsync().ConfigureAwait(false))
        {
            // Reporting is off: drop everything and return true, so no retry is scheduled.
            lock (gate) queue.Clear();
            return true;
        }

        ClientLogEntry[] batch;
        // Takes at most MaxEntriesPerRequest from the front. The rest stays queued, and
        // SendAfterAsync schedules another send while the queue is not empty.
        lock (gate) batch = [.. queue.Take(ClientLogRules.MaxEntriesPerRequest)];
        if (batch.Length == 0) return true;

        ClientDescription device = client.Value;
        var info = new ClientInfo(
            device.Platform, device.AppVersion, device.OsVersion, device.Device,
            CultureInfo.CurrentUICulture.Name,
            await GetInstallationIdAsync().ConfigureAwait(false),
            SessionId);

        try
        {
            // Endpoint is relative, so the HttpClient needs a BaseAddress.
            // JsonSerializerOptions.Web writes camelCase names.
            using var request =
                new HttpRequestMessage(HttpMethod.Post, Endpoint)
                {
                    Content = JsonContent.Create(new ClientLogRequest(info, batch),
                                                 options: JsonSerializerOptions.Web),
                };
            request.Headers.Add("X-Requested-With", "Dalrerix");

            using HttpResponseMessage response =
                await http.SendAsync(request, ct).ConfigureAwait(false);

            int status = (int)response.StatusCode;
            if (response.StatusCode is HttpStatusCode.NotFound or HttpStatusCode.Gone
                || status is >= 300 and < 400)
            {
                // The collector is gone or refuses, or something in the middle redirected:
                // stop for good rather than asking again.
                lock (gate)
                {
                    stopped = true;
                    queue.Clear();
                }
                return true;
            }

            // 408, 429 and 5xx keep the batch for a retry after RetryDelay. Any other status,
            // including other 4xx, removes the batch as if it were sent.
            if (response.StatusCode is HttpStatusCode.RequestTimeout
                or HttpStatusCode.TooManyRequests or >= HttpStatusCode.InternalServerError)
                return false;

            // Removal is by reference, so entries queued during the send stay queued, and sent
            // entries already trimmed by MaxQueued are simply not found.
            lock (gate)
                queue.RemoveAll(
                    entry => Array.Exists(batch, sent => ReferenceEquals(sent, entry)));
            return true;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            // No network yet, or the collector is down. Keep the entries - losing a report
            // because we could not send it is the same failure all over again.
            return false;
        }
    }

    /// <summary>
    /// The first 12 of the GUID's 32 hex digits.
    /// </summary>
    private static string NewId() => Guid.NewGuid().ToString("N")[..12];

    private static void Trace(Exception exception)
    {
        // Deliberately does nothing: there is nowhere safe to write a failure of the reporter.
    }

    private void Enqueue(ClientLogEntry entry)
    {
        // The signature is taken from the entry as reported, before Clean changes it.
        string signature = ClientLogRules.Signature(entry);
        entry = ClientLogRules.Clean(entry);
        DateTimeOffset now = time.GetUtcNow();

        lock (gate)
        {
            // enabled is false only once the setting is known. Until then entries queue, and
            // FlushAsync drops them if reporting turns out to be off.
            if (stopped || enabled == false) return;

            if (seen.TryGetValue(signature, out Seen? found))
            {
                // Example: an error reported at 12:00 recurs five times by 12:09, which only
                // raises Repeats. At 12:11 it is queued again with Count 6, and the window
                // restarts from 12:11.
                if (now - found.LastReported < RepeatWindow)
                {
                    seen[signature] = found with { Repeats = found.Repeats + entry.Count };
                    return;
                }

                entry = entry with { Count = entry.Count + found.Repeats };
            }
            else if (seen.Count >= MaxSignatures)
            {
                // Bounds memory: a page throwing the same error every second for days would
                // otherwise mean remembering forever what it has already reported.
                seen.Clear();
            }

            // Reset even when the per-session cap below drops the entry, so repeats held back
            // before the cap never reach a later Count.
            seen[signature] = new Seen(now, 0);

            if (reported >= MaxReportsPerSession) return;
            reported++;

            if (queue.Count >= MaxQueued) queue.RemoveAt(0);
            queue.Add(entry);

            ScheduleSend(SendDelay);
        }
    }

    private void ScheduleSend(TimeSpan delay)
    {
        // The caller holds gate. A send that is already pending will pick up the new entry.
        sending ??= SendAfterAsync(delay);
    }

    private async Task SendAfterAsync(TimeSpan delay)
    {
        bool retry = false;
        try
        {
            await Task.Delay(delay).ConfigureAwait(false);
            retry = !await FlushAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Trace(ex);
            retry = true;
        }
        finally
        {
            lock (gate)
            {
                sending = null;
                // Sends continue until the queue is empty or reporting has stopped. After a
                // failure or an exception the next send waits RetryDelay.
                if (queue.Count > 0 && !stopped) ScheduleSend(retry ? RetryDelay : SendDelay);
            }
        }
    }

    private void OnUnhandledException(object? sender, UnhandledExceptionEventArgs e)
    {
        if (e.ExceptionObject is not Exception exception) return;

        // When terminating, ReportCrash persists the queue, because nothing queued now would be
        // sent by this process.
        if (e.IsTerminating)
            ReportCrash(exception);
        else
            Report(ClientLogLevel.Critical, "AppDomain", exception.Message, exception);
    }

    private void OnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        // Flatten unwraps nested AggregateExceptions, so each inner failure gets its own report
        // and signature.
        foreach (Exception exception in e.Exception.Flatten().InnerExceptions)
            Report(ClientLogLevel.Error, nameof(TaskScheduler), exception.Message, exception);
    }

    private sealed record Seen(DateTimeOffset LastReported, int Repeats);
}
