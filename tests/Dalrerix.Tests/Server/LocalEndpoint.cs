using System.Net;
using System.Net.Sockets;
using System.Threading.Channels;
using Dalrerix.Core.Diagnostics;
using Dalrerix.Core.Versioning;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Dalrerix.Tests.Server;

/// <summary>A real HTTP endpoint on 127.0.0.1 (free port): answers api/version with <see cref="Release"/>,
/// records what is posted to the collector and answers it with <see cref="Status"/>.</summary>
internal sealed class LocalEndpoint : IAsyncDisposable
{
    private readonly WebApplication app;
    /// <summary>
    /// Unbounded, so the request handler never waits for a test to read.
    /// </summary>
    private readonly Channel<ClientLogRequest> posted = Channel.CreateUnbounded<ClientLogRequest>();

    public VersionResponse? Release { get; set; }
    public int Status { get; set; } = StatusCodes.Status204NoContent;
    /// <summary>
    /// After StartAsync, Urls holds the port actually bound. The trailing slash keeps relative
    /// paths under it.
    /// </summary>
    public Uri Address => new(app.Urls.First() + "/");
    /// <summary>
    /// True only while no posted batch waits unread.
    /// </summary>
    public bool Idle => !posted.Reader.TryPeek(out _);

    private LocalEndpoint()
    {
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        // Keeps the server's own log lines out of the test output.
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        app = builder.Build();
        app.Run(async context =>
        {
            HttpRequest request = context.Request;
            if (request.Path == "/api/version" && HttpMethods.IsGet(request.Method) && Release is not null)
                await context.Response.WriteAsJsonAsync(Release);
            else if (request.Path == "/api/diagnostics/client-logs" && HttpMethods.IsPost(request.Method)
                     && request.Headers["X-Requested-With"] == "Dalrerix")
            {
                // Writing to an unbounded channel always succeeds.
                posted.Writer.TryWrite((await request.ReadFromJsonAsync<ClientLogRequest>())!);
                // Leads a client that follows redirects to a 200 here.
                context.Response.Headers.Location = "/ok";
                context.Response.StatusCode = Status;
            }
            else if (request.Path != "/ok")
                context.Response.StatusCode = StatusCodes.Status404NotFound;
        });
    }

    public static async Task<LocalEndpoint> StartAsync()
    {
        var endpoint = new LocalEndpoint();
        await endpoint.app.StartAsync();
        return endpoint;
    }

    /// <summary>The next batch posted, waiting for the reporter's own send if need be.</summary>
    public async Task<ClientLogRequest> NextAsync() =>
        await posted.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(15));

    /// <summary>An address on this machine where nothing listens.</summary>
    public static Uri Unreachable()
    {
        // Port 0 takes a free port. The listener is stopped on return, so nothing answers there.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return new($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/");
    }

    public ValueTask DisposeAsync() => app.DisposeAsync();
}
