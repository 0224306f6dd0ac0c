// Stand-in for .NET MAUI's platform part, as Android's MainApplication or WinUI's App does it: starts the
// app with MauiProgram.CreateMauiApp(), opens the window the App creates and serves its BlazorWebView to
// a browser on the --urls given: the HostPage, the libraries' _content/…, blazor.server.js, and as
// _framework/blazor.webview.js a script that starts Blazor and adds each root component at its selector.
using System.Text.Json;
using Dalrerix.Maui;
using Microsoft.AspNetCore.Components.Server;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.Options;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

MauiApp maui = MauiProgram.CreateMauiApp();
Window window = maui.Services.GetRequiredService<IApplication>().CreateWindow(null);
var view = (BlazorWebView)window.Page.Content!;
WebApplication app = maui.WebApplication;

// The root components become JavaScript root components of the Blazor circuit.
CircuitRootComponentOptions roots = app.Services.GetRequiredService<IOptions<CircuitOptions>>().Value.RootComponents;
string adds = string.Concat(view.RootComponents.Select((component, i) =>
{
    roots.RegisterForJavaScript(component.ComponentType!, $"root{i}");
    return $"Blazor.rootComponents.add(document.querySelector({JsonSerializer.Serialize(component.Selector)}), 'root{i}', {{}});";
}));
string script = $$"""
    const blazor = document.createElement('script');
    blazor.src = '_framework/blazor.server.js';
    blazor.setAttribute('autostart', 'false');
    blazor.onload = async () => { await Blazor.start(); {{adds}} };
    document.body.appendChild(blazor);
    """;

// The HostPage's folder (the head's wwwroot) is served at the root, the libraries' at _content/….
app.UseStaticFiles();
app.MapBlazorHub();
app.MapGet("/_framework/blazor.webview.js", () => Results.Content(script, "text/javascript"));
app.MapFallbackToFile(Path.GetFileName(view.HostPage!));

foreach (string url in (new ConfigurationBuilder().AddCommandLine(args).Build()["urls"] ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
    app.Urls.Add(url);
app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"{window.Title}: {string.Join(" ", app.Urls)}"));
app.Run();
