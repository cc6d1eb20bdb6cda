// Part of the .NET MAUI stand-in: x:Name scopes (NameScope, INameScope).
namespace Microsoft.Maui.Controls.Internals;

/// <summary>
/// Has no UnregisterName, unlike MAUI's INameScope, so a registered name cannot be removed.
/// </summary>
public interface INameScope
{
    object? FindByName(string name);
    void RegisterName(string name, object scopedElement);
}

public class NameScope : INameScope
{
    public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);
    readonly Dictionary<string, object> _names = new();

    public static INameScope? GetNameScope(BindableObject bindable) => (INameScope?)bindable.GetValue(NameScopeProperty);
    public static void SetNameScope(BindableObject bindable, INameScope? value) => bindable.SetValue(NameScopeProperty, value);

    public object? FindByName(string name) => _names.TryGetValue(name, out var o) ? o : null;
    public void RegisterName(string name, object scopedElement)
    {
        if (!_names.TryAdd(name, scopedElement)) throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
    }
}
