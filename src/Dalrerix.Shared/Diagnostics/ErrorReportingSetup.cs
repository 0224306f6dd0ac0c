/*
 * Registers one ErrorReporter in the container, with its own HttpClient aimed at the given server.
 * It also adds the logger provider that feeds log entries into that reporter.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace Dalrerix.Shared.Diagnostics;

/// <summary>
/// Registers error reporting with a service container.
/// </summary>
public static class ErrorReportingSetup
{
    /// <returns>Given so the components can append it to their container in one expression.</returns>
    public static IServiceCollection AddErrorReporting(this IServiceCollection services,
        Uri serverAddress, Func<ClientDescription> describe, IDeviceSettings settings,
        IErrorReportStore? store = null)
    {
        // Automatic redirects are off so that FlushAsync sees a 3xx status and stops reporting.
        services.AddSingleton(provider => new ErrorReporter(
            new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
            {
                // The relative Endpoint path is resolved against this base address.
                BaseAddress = serverAddress,
                Timeout = TimeSpan.FromSeconds(30.0),
            },
            describe,
            provider.GetService<TimeProvider>() ?? TimeProvider.System,
            store ?? new NoErrorReportStore(),
            settings));

        // TryAddEnumerable adds the provider only once, even if this method runs again.
        services.TryAddEnumerable(
            ServiceDescriptor.Singleton<ILoggerProvider, ErrorReportingLoggerProvider>());

        return services;
    }
}
