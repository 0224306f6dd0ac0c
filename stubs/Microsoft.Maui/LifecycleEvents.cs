// Stand-in for .NET MAUI's Microsoft.Maui.LifecycleEvents namespace, which MauiProgram imports; its
// members are only used on Windows.
namespace Microsoft.Maui.LifecycleEvents;

internal static class LifecycleEvents;
