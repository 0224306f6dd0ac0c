// Stand-in for .NET MAUI's AddMauiBlazorWebView: here the BlazorWebView's components run as
// server-side Blazor (with the component services a BlazorWebView has, e.g. query parameters).
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;

namespace Microsoft.Extensions.DependencyInjection;

public static class BlazorWebViewServiceCollectionExtensions
{
    /// <summary>
    /// Returns IServerSideBlazorBuilder here; MAUI's returns IMauiBlazorWebViewBuilder.
    /// </summary>
    public static IServerSideBlazorBuilder AddMauiBlazorWebView(this IServiceCollection services)
    {
        IServerSideBlazorBuilder blazor = services.AddRazorComponents().AddInteractiveServerComponents();
        // A BlazorWebView logs what an ErrorBoundary catches as an error (server-side Blazor only warns).
        services.AddScoped<IErrorBoundaryLogger, ErrorBoundaryLogger>();
        return blazor;
    }

    private sealed class ErrorBoundaryLogger(ILogger<ErrorBoundary> logger) : IErrorBoundaryLogger
    {
        public ValueTask LogErrorAsync(Exception exception)
        {
            logger.LogError(exception, "{Message}", exception.Message);
            return ValueTask.CompletedTask;
        }
    }
}
