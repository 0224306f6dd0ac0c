// Stand-in for .NET MAUI's AddMauiBlazorWebView: here the BlazorWebView's components run as
// server-side Blazor (with the component services a BlazorWebView has, e.g. query parameters).
namespace Microsoft.Extensions.DependencyInjection;

public static class BlazorWebViewServiceCollectionExtensions
{
    public static IServerSideBlazorBuilder AddMauiBlazorWebView(this IServiceCollection services) =>
        services.AddRazorComponents().AddInteractiveServerComponents();
}
