/*
 * Content page whose layout comes from the XAML that InitializeComponent loads.
 */
namespace Dalrerix.Maui;

public partial class MainPage : ContentPage
{
    public MainPage()
    {
        InitializeComponent();
    }
}
