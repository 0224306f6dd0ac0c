// Stand-in for .NET MAUI's MauiApp and MauiAppBuilder: one ASP.NET Core container serves
// MauiProgram and the screens; the stand-in host (stubs/MauiHost) serves the web app built here.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Microsoft.Maui.Hosting;

public sealed class MauiApp
{
    internal MauiApp(WebApplication web) => WebApplication = web;

    public static MauiAppBuilder CreateBuilder() => new();

    public IServiceProvider Services => WebApplication.Services;

    /// <summary>The web app the host serves the BlazorWebView from.</summary>
    public WebApplication WebApplication { get; }
}

public sealed class MauiAppBuilder
{
    private readonly WebApplicationBuilder web;

    internal MauiAppBuilder()
    {
        web = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        // The app's and the libraries' wwwroot, as the real BlazorWebView serves them from the app package.
        web.WebHost.UseStaticWebAssets();
        web.Logging.SetMinimumLevel(LogLevel.Warning);
    }

    public IServiceCollection Services => web.Services;

    public MauiAppBuilder UseMauiApp<TApp>() where TApp : class, IApplication
    {
        Services.AddSingleton<IApplication, TApp>();
        return this;
    }

    public MauiApp Build() => new(web.Build());
}
