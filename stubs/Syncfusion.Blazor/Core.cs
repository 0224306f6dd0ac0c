// Stands in for Syncfusion Blazor (part Syncfusion.Blazor): service registration, the string localizer,
// the chart themes and the shared base of the stand-in components.
using System.Collections;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Syncfusion.Blazor;

public static class SyncfusionBlazorServiceCollectionExtensions
{
    /// <summary>Registers what the components need: a localizer (the app's own one, registered later, wins).</summary>
    public static IServiceCollection AddSyncfusionBlazor(this IServiceCollection services)
    {
        services.TryAddSingleton<ISyncfusionStringLocalizer, KeyLocalizer>();
        return services;
    }

    private sealed class KeyLocalizer : ISyncfusionStringLocalizer
    {
        public string GetText(string key) => key;
    }
}

/// <summary>Gives the built-in texts of the components (button captions, empty texts, tooltips).</summary>
public interface ISyncfusionStringLocalizer
{
    string GetText(string key);
}

public enum Theme { Fluent2, Fluent2Dark }

/// <summary>A component that collects the setting components written inside its child content.</summary>
public abstract class SfNode : ComponentBase
{
    internal readonly List<SfNode> Children = [];

    [Parameter] public RenderFragment? ChildContent { get; set; }

    internal T? Child<T>() where T : SfNode => Children.OfType<T>().FirstOrDefault();

    internal IEnumerable<T> All<T>() where T : SfNode => Children.OfType<T>();

    internal abstract void Refresh();

    /// <summary>Renders the child content, telling the setting components inside whom they belong to.</summary>
    protected void RenderChildren(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<SfNode>>(0);
        builder.AddComponentParameter(1, "Value", this);
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddComponentParameter(3, "ChildContent", ChildContent);
        builder.CloseComponent();
    }

    /// <summary>The value of the named property of a data item.</summary>
    internal static object? Read(object? item, string? property) =>
        item is null || property is null ? null : item.GetType().GetProperty(property)?.GetValue(item);

    internal static IEnumerable<object> Items(IEnumerable? source) => source?.Cast<object>() ?? [];
}

/// <summary>A setting component: renders nothing itself, its container reads its parameters.</summary>
public abstract class SfPart : SfNode, IDisposable
{
    [CascadingParameter] private SfNode? Parent { get; set; }

    protected override void OnInitialized() => Parent?.Children.Add(this);

    protected override void OnParametersSet() => Parent?.Refresh();

    protected override void BuildRenderTree(RenderTreeBuilder builder) => RenderChildren(builder);

    internal override void Refresh() => Parent?.Refresh();

    public void Dispose()
    {
        if (Parent?.Children.Remove(this) == true) Parent.Refresh();
    }
}

/// <summary>
/// A component that draws itself from its setting components. Its own output is a separate view after the
/// child content, redrawn whenever a setting changes, so it always shows the settings' current values.
/// </summary>
public abstract class SfContainer : SfNode
{
    private View? _view;

    [Inject] private ISyncfusionStringLocalizer Localizer { get; set; } = default!;

    protected string Text(string key) => Localizer.GetText(key);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        RenderChildren(builder);
        builder.OpenComponent<View>(4);
        builder.AddComponentParameter(5, "Content", (RenderFragment)RenderView);
        builder.AddComponentReferenceCapture(6, view => _view = (View)view);
        builder.CloseComponent();
    }

    protected abstract void RenderView(RenderTreeBuilder builder);

    internal override void Refresh() => _view?.Refresh();

    private sealed class View : ComponentBase
    {
        [Parameter] public RenderFragment? Content { get; set; }

        internal void Refresh() => StateHasChanged();

        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, Content);
    }
}

/// <summary>Shared part of the input components: a value bound with @bind-Value, shown as a text field.</summary>
public abstract class SfInputBase<TValue> : ComponentBase
{
    [Parameter] public TValue Value { get; set; } = default!;
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>>? ValueExpression { get; set; }
    [Parameter] public string? ID { get; set; }
    [Parameter] public string? Placeholder { get; set; }

    protected Task SetAsync(TValue value)
    {
        Value = value;
        return ValueChanged.InvokeAsync(value);
    }

    /// <summary>An input (or textarea) showing <paramref name="text"/>; a change hands the new text to <paramref name="changed"/>.</summary>
    protected void RenderInput(RenderTreeBuilder builder, string? text, Func<string, Task> changed,
        bool multiline = false, bool invalid = false, string? inputMode = null)
    {
        builder.OpenElement(0, multiline ? "textarea" : "input");
        builder.AddAttribute(1, "class", invalid ? "e-input e-error" : "e-input");
        builder.AddAttribute(2, "id", ID);
        builder.AddAttribute(3, "placeholder", Placeholder);
        builder.AddAttribute(4, "inputmode", inputMode);
        builder.AddAttribute(5, "aria-invalid", invalid ? "true" : null);
        builder.AddAttribute(6, "value", text);
        builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => changed(e.Value as string ?? "")));
        builder.CloseElement();
    }
}
