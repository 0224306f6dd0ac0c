// Stand-in for .NET MAUI's IApplication and IActivationState: the platform asks the app for its window.
using Microsoft.Maui.Controls;

namespace Microsoft.Maui;

/// <summary>
/// MAUI's IApplication has more members than CreateWindow.
/// </summary>
public interface IApplication
{
    Window CreateWindow(IActivationState? activationState);
}

public interface IActivationState;
