// Stand-in for .NET MAUI's BlazorWebView: holds the HostPage and the root components; the stand-in
// host (stubs/MauiHost) serves them to a browser.
using System.Diagnostics.CodeAnalysis;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public class BlazorWebView
{
    public string? HostPage { get; set; }

    public List<RootComponent> RootComponents { get; } = [];
}

public class RootComponent
{
    public string? Selector { get; set; }

    [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)]
    public Type? ComponentType { get; set; }
}
