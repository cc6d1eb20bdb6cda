// Part of the .NET MAUI stand-in: BindableProperty, BindableObject and its value layers (style < local < trigger).
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
public delegate object CreateDefaultValueDelegate(BindableObject bindable);

public sealed class BindableProperty
{
    public static readonly object UnsetValue = new();
    internal BindingPropertyChangedDelegate? Changed;
    internal CreateDefaultValueDelegate? DefaultCreator;

    BindableProperty(string name, Type returnType, Type declaringType, object? defaultValue, BindingMode mode)
    {
        PropertyName = name; ReturnType = returnType; DeclaringType = declaringType; DefaultBindingMode = mode == BindingMode.Default ? BindingMode.OneWay : mode;
        DefaultValue = defaultValue ?? (returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null ? Activator.CreateInstance(returnType) : null);
    }

    public string PropertyName { get; }
    public Type ReturnType { get; }
    public Type DeclaringType { get; }
    public object? DefaultValue { get; }
    public BindingMode DefaultBindingMode { get; }
    /// <summary>
    /// Always false: there is no read-only kind of property here, unlike MAUI's CreateReadOnly
    /// properties.
    /// </summary>
    public bool IsReadOnly => false;

    public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object? defaultValue = null,
        BindingMode defaultBindingMode = BindingMode.OneWay,
        BindingPropertyChangedDelegate? propertyChanged = null, CreateDefaultValueDelegate? defaultValueCreator = null)
        => new(propertyName, returnType, declaringType, defaultValue, defaultBindingMode)
        { Changed = propertyChanged, DefaultCreator = defaultValueCreator };

    public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object? defaultValue = null,
        BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate? propertyChanged = null)
        => Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, propertyChanged);

    public override string ToString() => DeclaringType.Name + "." + PropertyName;
}

public abstract class BindableObject : INotifyPropertyChanged
{
    internal const int StyleLayer = 0, LocalLayer = 1, TriggerLayer = 2;
    internal static readonly object LocalOwner = new();

    internal sealed class Entry
    {
        public int Layer; public object Owner = null!; public object? Value; public bool HasValue; public BindingExpression? Expr;
    }

    sealed class Slot { public readonly List<Entry> Entries = new(); public object? Default; public bool DefaultMade; }

    readonly Dictionary<BindableProperty, Slot> _slots = new();
    object? _inheritedContext;
    bool _pushing;

    public static readonly BindableProperty BindingContextProperty =
        BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null,
            propertyChanged: (b, o, n) => b.BindingContextDidChange());

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler? BindingContextChanged;

    public object? BindingContext
    {
        get => GetValue(BindingContextProperty);
        set => SetValue(BindingContextProperty, value);
    }

    public IDispatcher Dispatcher => Dispatching.Dispatcher.Main;

    public object? GetValue(BindableProperty property)
    {
        if (_slots.TryGetValue(property, out var slot))
        {
            Entry? top = null;
            foreach (var e in slot.Entries)
                if (e.HasValue && (top == null || e.Layer >= top.Layer)) top = e;
            if (top != null) return top.Value;
        }
        if (property == BindingContextProperty) return _inheritedContext;
        return DefaultOf(property);
    }

    object? DefaultOf(BindableProperty p)
    {
        if (p.DefaultCreator == null) return p.DefaultValue;
        var slot = SlotOf(p);
        if (!slot.DefaultMade) { slot.Default = p.DefaultCreator(this); slot.DefaultMade = true; }
        return slot.Default;
    }

    Slot SlotOf(BindableProperty p)
    {
        if (!_slots.TryGetValue(p, out var s)) _slots[p] = s = new Slot();
        return s;
    }


    public void SetValue(BindableProperty property, object? value)
    {
        var slot = SlotOf(property);
        var local = slot.Entries.FirstOrDefault(e => e.Layer == LocalLayer);
        if (local?.Expr != null && local.Expr.EffectiveMode(property) is BindingMode.OneWay or BindingMode.OneTime)
        {
            local.Expr.Detach();
            local.Expr = null;
        }
        SetLayerValue(property, LocalLayer, LocalOwner, value);
        if (local?.Expr != null && !_pushing) local.Expr.PushBack(GetValue(property));
    }

    public void SetBinding(BindableProperty targetProperty, BindingBase binding)
    {
        RemoveBinding(targetProperty);
        var expr = new BindingExpression(binding, this, targetProperty.ReturnType, targetProperty,
            v => SetFromBinding(targetProperty, LocalLayer, LocalOwner, v));
        var entry = GetEntry(targetProperty, LocalLayer, LocalOwner, create: true)!;
        entry.Expr = expr;
        expr.Apply();
    }

    public void RemoveBinding(BindableProperty property)
    {
        var e = GetEntry(property, LocalLayer, LocalOwner, create: false);
        if (e?.Expr != null) { e.Expr.Detach(); e.Expr = null; }
    }

    internal Entry? GetEntry(BindableProperty p, int layer, object owner, bool create)
    {
        var slot = SlotOf(p);
        var e = slot.Entries.FirstOrDefault(x => x.Layer == layer && x.Owner == owner);
        if (e == null && create) slot.Entries.Add(e = new Entry { Layer = layer, Owner = owner });
        return e;
    }

    internal void SetFromBinding(BindableProperty p, int layer, object owner, object? value)
    {
        _pushing = true;
        try
        {
            if (value == BindableProperty.UnsetValue) RemoveEntry(p, layer, owner, keepBinding: true);
            else if (ValueConverter.TryConvert(value, p.ReturnType, out var v)) SetLayerValue(p, layer, owner, v);
        }
        finally { _pushing = false; }
    }

    internal void SetLayerValue(BindableProperty p, int layer, object owner, object? value)
    {
        if (!ValueConverter.TryConvert(value, p.ReturnType, out var converted))
            throw new ArgumentException($"Value of type {value?.GetType().Name} cannot be set on {p}");
        var old = GetValue(p);
        var e = GetEntry(p, layer, owner, create: true)!;
        e.Value = converted; e.HasValue = true;
        // re-add so the newest trigger setter wins within its layer
        if (layer == TriggerLayer) { var s = SlotOf(p); s.Entries.Remove(e); s.Entries.Add(e); }
        Notify(p, old);
    }

    /// <summary>A type's own default (below any style setter).</summary>
    internal void SetDefaultValue(BindableProperty p, object? value)
    {
        var old = GetValue(p);
        SlotOf(p).Entries.Insert(0, new Entry { Layer = StyleLayer, Owner = p, Value = value, HasValue = true });
        Notify(p, old);
    }

    internal void RemoveEntry(BindableProperty p, int layer, object owner, bool keepBinding)
    {
        if (!_slots.TryGetValue(p, out var slot)) return;
        var e = slot.Entries.FirstOrDefault(x => x.Layer == layer && x.Owner == owner);
        if (e == null) return;
        var old = GetValue(p);
        if (keepBinding && e.Expr != null) { e.HasValue = false; e.Value = null; }
        else { e.Expr?.Detach(); slot.Entries.Remove(e); }
        Notify(p, old);
    }

    void Notify(BindableProperty p, object? old)
    {
        var now = GetValue(p);
        if (Equals(old, now)) return;
        p.Changed?.Invoke(this, old!, now!);
        OnPropertyChanged(p.PropertyName);
    }

    internal void SetInheritedBindingContext(object? context)
    {
        var old = BindingContext;
        _inheritedContext = context;
        Notify(BindingContextProperty, old);
    }

    void BindingContextDidChange()
    {
        ApplyBindings();
        OnBindingContextChanged();
    }

    internal void ApplyBindings()
    {
        foreach (var e in _slots.Values.SelectMany(s => s.Entries).Where(e => e.Expr != null).ToList()) e.Expr!.Apply();
        foreach (var x in ExtraExpressions.ToList()) x.Apply();
    }

    internal void ApplyRelativeBindings()
    {
        foreach (var e in _slots.Values.SelectMany(s => s.Entries).Where(e => e.Expr?.IsRelative == true).ToList()) e.Expr!.Apply();
        foreach (var x in ExtraExpressions.Where(x => x.IsRelative).ToList()) x.Apply();
    }

    /// <summary>Expressions not bound to a property (trigger conditions) that follow the binding context.</summary>
    internal List<BindingExpression> ExtraExpressions { get; } = new();

    protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}

/// <summary>Converts bound and set values to a property's type (numbers, text, enums, colours, brushes, implicit operators).</summary>
public static class ValueConverter
{
    public static bool TryConvert(object? value, Type type, out object? result)
    {
        result = value;
        if (type == typeof(object)) return true;
        var target = Nullable.GetUnderlyingType(type) ?? type;
        if (value == null)
        {
            result = type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            return true;
        }
        if (target.IsInstanceOfType(value)) return true;
        var culture = CultureInfo.CurrentCulture;
        try
        {
            if (target == typeof(string)) { result = value is IFormattable f ? f.ToString(null, culture) : value.ToString(); return true; }
            if (value is string s)
            {
                if (target.IsEnum) { result = Enum.Parse(target, s.Trim(), true); return true; }
                if (target == typeof(Color)) { result = Color.Parse(s.Trim()); return true; }
                if (target == typeof(Brush)) { result = new SolidColorBrush(Color.Parse(s.Trim())); return true; }
                if (target == typeof(Thickness)) { result = Thickness.Parse(s); return true; }
                if (target == typeof(CornerRadius)) { result = CornerRadius.Parse(s); return true; }
                if (target == typeof(GridLength)) { result = GridLength.Parse(s); return true; }
                if (target == typeof(bool)) { result = bool.Parse(s.Trim()); return true; }
                if (target == typeof(DateTime)) { result = DateTime.Parse(s, culture); return true; }
                if (target == typeof(TimeSpan)) { result = TimeSpan.Parse(s, culture); return true; }
                if (target == typeof(Uri)) { result = new Uri(s, UriKind.RelativeOrAbsolute); return true; }
                if (s.Length == 0 && target.IsPrimitive || s.Length == 0 && target == typeof(decimal)) return false;
            }
            if (target.IsEnum) { result = Enum.ToObject(target, value); return true; }
            if (target == typeof(Brush) && value is Color c) { result = new SolidColorBrush(c); return true; }
            var op = FindImplicit(target, value.GetType());
            if (op != null) { result = op(value); return true; }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            {
                result = Convert.ChangeType(value, target, culture);
                return true;
            }
        }
        catch (Exception) { }
        result = null;
        return false;
    }

    static Func<object, object?>? FindImplicit(Type target, Type source)
    {
        foreach (var t in new[] { target, source })
            foreach (var m in t.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
                if (m.Name == "op_Implicit" && target.IsAssignableFrom(m.ReturnType) && m.GetParameters()[0].ParameterType.IsAssignableFrom(source))
                    return v => m.Invoke(null, new[] { v });
        if (source != typeof(double) && source.IsPrimitive && source != typeof(bool) && FindImplicit(target, typeof(double)) is { } d)
            return v => d(Convert.ToDouble(v, CultureInfo.InvariantCulture));
        return null;
    }
}
