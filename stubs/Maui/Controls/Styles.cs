// Part of the .NET MAUI stand-in: Style, Setter, DataTrigger and ResourceDictionary (merged).
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Microsoft.Maui.Controls;

[ContentProperty(nameof(Value))]
public sealed class Setter
{
    public BindableProperty Property { get; set; } = null!;
    public object? Value { get; set; }

    internal void Apply(BindableObject target, int layer, object owner)
    {
        if (Value is BindingBase binding)
        {
            var entry = target.GetEntry(Property, layer, owner, create: true)!;
            entry.Expr?.Detach();
            entry.Expr = new BindingExpression(binding, target, Property.ReturnType, Property, v => target.SetFromBinding(Property, layer, owner, v));
            entry.Expr.Apply();
        }
        else target.SetFromBinding(Property, layer, owner, Value);
    }

    internal void Unapply(BindableObject target, int layer, object owner) => target.RemoveEntry(Property, layer, owner, keepBinding: false);
}

[ContentProperty(nameof(Setters))]
public sealed class Style
{
    internal static readonly object StyleOwner = new();

    public Style(Type targetType) => TargetType = targetType;
    public Type TargetType { get; }
    public IList<Setter> Setters { get; } = new List<Setter>();

    /// <summary>
    /// The setters are applied without checking TargetType against the element's type. MAUI throws
    /// InvalidOperationException when an explicit style's TargetType does not fit the element.
    /// </summary>
    internal void ApplyTo(VisualElement target)
    {
        foreach (var s in Setters) s.Apply(target, BindableObject.StyleLayer, StyleOwner);
    }

    internal void UnapplyFrom(VisualElement target)
    {
        foreach (var s in Setters) s.Unapply(target, BindableObject.StyleLayer, StyleOwner);
    }
}

public abstract class TriggerBase : BindableObject
{
    protected TriggerBase(Type targetType) => TargetType = targetType;
    public Type TargetType { get; }
    public IList<Setter> Setters { get; } = new List<Setter>();
    internal abstract void AttachTo(VisualElement element);
    internal abstract void DetachFrom(VisualElement element);
}

[ContentProperty(nameof(Setters))]
public sealed class DataTrigger : TriggerBase
{
    readonly Dictionary<VisualElement, (BindingExpression expr, bool active)> _attached = new();

    public DataTrigger(Type targetType) : base(targetType) { }
    public BindingBase Binding { get; set; } = null!;
    public object? Value { get; set; }

    internal override void AttachTo(VisualElement element)
    {
        var expr = new BindingExpression(Binding, element, typeof(object), null, v => Evaluate(element, v));
        _attached[element] = (expr, false);
        element.ExtraExpressions.Add(expr);
        expr.Apply();
    }

    internal override void DetachFrom(VisualElement element)
    {
        if (!_attached.Remove(element, out var a)) return;
        a.expr.Detach();
        element.ExtraExpressions.Remove(a.expr);
        if (a.active) foreach (var s in Setters) s.Unapply(element, TriggerLayer, s);
    }

    void Evaluate(VisualElement element, object? bound)
    {
        if (!_attached.TryGetValue(element, out var a)) return;
        var match = Matches(bound, Value);
        if (match == a.active) return;
        _attached[element] = (a.expr, match);
        foreach (var s in Setters)
            if (match) s.Apply(element, TriggerLayer, s);
            else s.Unapply(element, TriggerLayer, s);
    }

    internal static bool Matches(object? bound, object? value)
    {
        if (bound == BindableProperty.UnsetValue) return false;
        if (Equals(bound, value)) return true;
        if (bound == null || value == null) return false;
        if (ValueConverter.TryConvert(value, bound.GetType(), out var v) && Equals(bound, v)) return true;
        return string.Equals(bound.ToString(), value.ToString(), StringComparison.OrdinalIgnoreCase);
    }
}

public class ResourceDictionary : IDictionary<string, object>
{
    readonly Dictionary<string, object> _own = new();

    public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();
    /// <summary>
    /// Setting Source only stores the Uri in this stub; MAUI also loads the resources of the
    /// dictionary it points to.
    /// </summary>
    public Uri? Source { get; set; }

    public object this[string key]
    {
        get => TryGetValue(key, out var v) ? v : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
        set => _own[key] = value;
    }

    /// <summary>
    /// A key that is already present is overwritten here, whereas MAUI's Add throws
    /// ArgumentException for a duplicate key.
    /// </summary>
    public void Add(string key, object value) => _own[key] = value;
    public void Add(ResourceDictionary mergedResourceDictionary) => MergedDictionaries.Add(mergedResourceDictionary);

    public bool TryGetValue(string key, [MaybeNullWhen(false)] out object value)
    {
        if (_own.TryGetValue(key, out value)) return true;
        foreach (var m in MergedDictionaries.Reverse())
            if (m.TryGetValue(key, out value)) return true;
        value = null;
        return false;
    }

    public bool ContainsKey(string key) => TryGetValue(key, out _);
    public bool Remove(string key) => _own.Remove(key);
    public void Clear() => _own.Clear();
    public int Count => _own.Count;
    public ICollection<string> Keys => _own.Keys;
    public ICollection<object> Values => _own.Values;
    public bool IsReadOnly => false;
    void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
    bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_own).Contains(item);
    void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int index) => ((ICollection<KeyValuePair<string, object>>)_own).CopyTo(array, index);
    bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => _own.Remove(item.Key);
    public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _own.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
