// Stand-in for .NET MAUI's AddMauiBlazorWebView: here the BlazorWebView's components run as
// server-side Blazor.
using Microsoft.AspNetCore.Components.WebView.Maui;

namespace Microsoft.Extensions.DependencyInjection;

public static class BlazorWebViewServiceCollectionExtensions
{
    public static IServerSideBlazorBuilder AddMauiBlazorWebView(this IServiceCollection services) =>
        services.AddServerSideBlazor();
}
