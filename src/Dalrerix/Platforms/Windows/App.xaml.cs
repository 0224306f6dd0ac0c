/*
 * The Windows entry application, which builds the app with MauiProgram.
 */
namespace Dalrerix.Maui.WinUI;

public partial class App : MauiWinUIApplication
{
    public App()
    {
        InitializeComponent();
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
