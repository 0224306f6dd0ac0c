/*
 * The Android launcher activity that shows the MAUI app.
 */
using Android.App;
using Android.Content.PM;

namespace Dalrerix.Maui;

/// <summary>
/// Rotation, resizing and theme switches don't recreate the activity.
/// </summary>
[Activity(Theme = "@style/Maui.MainTheme.NoActionBar", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize
    | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
public class MainActivity : MauiAppCompatActivity
{
}
