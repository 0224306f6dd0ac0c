/*
 * The Android application object, which builds the app through the shared MauiProgram setup.
 */
using Android.App;
using Android.Runtime;

namespace Dalrerix.Maui;

[Application]
public class MainApplication(IntPtr handle, JniHandleOwnership ownership) : MauiApplication(handle, ownership)
{
    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
