// Stand-in for valsarex's Dalrerix server (which cannot be had here): answers the two calls the app
// makes – GET api/version (the release from configuration) and POST api/diagnostics/client-logs
// (checked with ClientLogRules, appended as JSON lines to a file). Loopback only (--urls).
using System.Text.Encodings.Web;
using System.Text.Json;
using Dalrerix.Core.Diagnostics;
using Dalrerix.Core.Versioning;
using Microsoft.AspNetCore.Http.Features;

WebApplication app = WebApplication.CreateBuilder(args).Build();

string logFile = Path.GetFullPath(app.Configuration["LogFile"] is { Length: > 0 } file
    ? file : Path.Combine(Path.GetTempPath(), "dalrerix-client-logs.jsonl"));
Console.WriteLine($"Fehlerberichte: {logFile}");
Lock gate = new();
JsonSerializerOptions json = new(JsonSerializerOptions.Web) { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

// Release:Version, Release:Build, Release:Downloads:<key>:Url|Size; a relative Url is resolved
// against this server's address.
app.MapGet("api/version", (HttpRequest http) =>
{
    IConfigurationSection release = app.Configuration.GetSection("Release");
    string version = release["Version"] ?? "0.0.0";
    int build = release.GetValue<int>("Build");
    var self = new Uri($"{http.Scheme}://{http.Host}{http.PathBase}/");
    Dictionary<string, AvailableApp> downloads = [];
    foreach (string key in new[] { AppPlatforms.Android, AppPlatforms.Windows })
        if (release[$"Downloads:{key}:Url"] is { Length: > 0 } url)
            downloads[key] = new(new Uri(self, url).ToString(), release.GetValue<long>($"Downloads:{key}:Size"));
    return new VersionResponse(version, build, new AvailableApps(version, build, downloads));
});

app.MapPost("api/diagnostics/client-logs", async (HttpContext context) =>
{
    // Kestrel answers a longer body (also a chunked one) with 413 while it is read.
    if (context.Features.Get<IHttpMaxRequestBodySizeFeature>() is { IsReadOnly: false } limit)
        limit.MaxRequestBodySize = ClientLogRules.MaxRequestBytes;

    ClientLogRequest? request;
    try
    {
        request = await context.Request.ReadFromJsonAsync<ClientLogRequest>();
    }
    catch (BadHttpRequestException ex)
    {
        return Results.StatusCode(ex.StatusCode);
    }
    catch (Exception ex) when (ex is JsonException or InvalidOperationException)
    {
        request = null;
    }
    if (!ClientLogRules.IsAcceptable(request)) return Results.BadRequest();

    ClientInfo client = ClientLogRules.Clean(request!.Client);
    client = client with { Platform = ClientLogRules.Platform(client.Platform) };
    string[] lines = [.. request.Entries.Select(entry => JsonSerializer.Serialize(
        new { Received = DateTimeOffset.UtcNow, Client = client, Entry = ClientLogRules.Clean(entry) },
        json))];
    lock (gate) File.AppendAllLines(logFile, lines);
    foreach (string line in lines) Console.WriteLine(line);
    return Results.NoContent();
});

app.Run();
