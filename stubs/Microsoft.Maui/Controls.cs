// Stand-in for .NET MAUI's Application, Window and ContentPage: the page's XAML is inflated by
// InitializeComponent from the resource the head embeds.
namespace Microsoft.Maui.Controls;

public abstract class Element
{
    protected void InitializeComponent() => Xaml.Load(this);
}

public abstract class Application : Element, IApplication
{
    public ResourceDictionary? Resources { get; set; }

    /// <summary>
    /// Abstract here; virtual in MAUI.
    /// </summary>
    protected abstract Window CreateWindow(IActivationState? activationState);

    Window IApplication.CreateWindow(IActivationState? activationState) => CreateWindow(activationState);
}

public class Window(ContentPage page)
{
    public ContentPage Page { get; } = page;

    public string? Title { get; set; }
}

public class ContentPage : Element
{
    public object? Content { get; set; }
}

public class ResourceDictionary : Dictionary<string, object>;
