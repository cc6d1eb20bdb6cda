// Part of the .NET MAUI stand-in: bindings (path, typed getter, app theme, relative source) and the engine that runs them.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public interface IValueConverter
{
    object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture);
    object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture);
}

public abstract class BindingBase
{
    public BindingMode Mode { get; set; }
    public string? StringFormat { get; set; }
    public object? TargetNullValue { get; set; }
    public object? FallbackValue { get; set; }
}

public sealed class Binding : BindingBase
{
    public Binding() { }
    public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter? converter = null,
        object? converterParameter = null, string? stringFormat = null, object? source = null)
    {
        Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
    }
    public string Path { get; set; } = ".";
    public IValueConverter? Converter { get; set; }
    public object? ConverterParameter { get; set; }
    public object? Source { get; set; }
}

public sealed class TypedBinding<TSource, TProperty> : BindingBase
{
    public TypedBinding(Func<TSource, TProperty> getter) => Getter = getter;
    public Func<TSource, TProperty> Getter { get; }
    public IValueConverter? Converter { get; set; }
    public object? ConverterParameter { get; set; }
    public object? Source { get; set; }
}

/// <summary>What {AppThemeBinding} and SetAppTheme produce: the light value unless the app's theme is dark.</summary>
public sealed class AppThemeBinding : BindingBase
{
    public object? Light { get; set; }
    public object? Dark { get; set; }
    /// <summary>
    /// Only Light and Dark are kept here, unlike MAUI, whose AppThemeBinding also has a Default
    /// value. In this stub a dark theme with no Dark value falls back to Light, and any other theme
    /// always gives Light, even when Light is null.
    /// </summary>
    internal object? Current => Application.Current?.RequestedTheme == AppTheme.Dark ? Dark ?? Light : Light;
}

/// <summary>
/// This stub has a single mode. MAUI's RelativeBindingSourceMode also has Self, TemplatedParent and
/// FindAncestor.
/// </summary>
public enum RelativeBindingSourceMode { FindAncestorBindingContext }

/// <summary>Only FindAncestorBindingContext: the nearest ancestor whose BindingContext is of AncestorType.</summary>
public sealed class RelativeBindingSource
{
    /// <summary>
    /// The mode argument is ignored in this stub, so every instance acts as
    /// FindAncestorBindingContext. MAUI's RelativeBindingSource keeps the mode in its Mode
    /// property.
    /// </summary>
    public RelativeBindingSource(RelativeBindingSourceMode mode, Type ancestorType) => AncestorType = ancestorType;
    public Type AncestorType { get; }
}

/// <summary>One live binding: reads the source path, follows INotifyPropertyChanged, writes back when two-way.</summary>
internal sealed class BindingExpression
{
    readonly BindableObject _target;
    readonly Type _targetType;
    readonly BindableProperty? _property;
    readonly Action<object?> _set;
    readonly List<Action> _unsubscribe = new();
    object? _leaf;
    PropertyInfo? _leafProp;

    public BindingExpression(BindingBase binding, BindableObject target, Type targetType, BindableProperty? property, Action<object?> set)
    {
        Binding = binding; _target = target; _targetType = targetType; _property = property; _set = set;
        if (binding is AppThemeBinding) Application.ThemeChanged += OnTheme;
    }

    public BindingBase Binding { get; }
    public bool IsRelative => Binding is Binding { Source: RelativeBindingSource };

    void OnTheme() => Apply();

    public BindingMode EffectiveMode(BindableProperty? p)
        => Binding.Mode != BindingMode.Default ? Binding.Mode : p?.DefaultBindingMode ?? BindingMode.OneWay;

    public void Detach()
    {
        Unsubscribe();
        if (Binding is AppThemeBinding) Application.ThemeChanged -= OnTheme;
    }

    void Unsubscribe()
    {
        foreach (var u in _unsubscribe) u();
        _unsubscribe.Clear();
    }

    public void Apply()
    {
        var mode = EffectiveMode(_property);
        Unsubscribe();
        _leaf = null; _leafProp = null;
        if (Binding is AppThemeBinding theme) { _set(theme.Current); return; }
        if (mode == BindingMode.OneWayToSource) { ResolveLeaf(); return; }
        var (ok, value) = Evaluate(mode != BindingMode.OneTime);
        if (!ok) { _set(Binding.FallbackValue ?? BindableProperty.UnsetValue); return; }
        var (converter, parameter) = ConverterOf();
        if (converter != null) value = converter.Convert(value, _targetType, parameter, CultureInfo.CurrentUICulture);
        if (Binding.StringFormat != null && value != null) value = string.Format(CultureInfo.CurrentCulture, Binding.StringFormat, value);
        if (value == null && Binding.TargetNullValue != null) value = Binding.TargetNullValue;
        _set(value);
    }

    (IValueConverter?, object?) ConverterOf() => Binding switch
    {
        Binding b => (b.Converter, b.ConverterParameter),
        _ => Binding.GetType().GetProperty("Converter")?.GetValue(Binding) is IValueConverter c
            ? (c, Binding.GetType().GetProperty("ConverterParameter")!.GetValue(Binding)) : (null, null)
    };

    object? Source(out bool ok)
    {
        ok = true;
        var explicitSource = Binding switch { Binding b => b.Source, _ => Binding.GetType().GetProperty("Source")?.GetValue(Binding) };
        if (explicitSource is RelativeBindingSource rel)
        {
            for (var e = (_target as Element)?.Parent; e != null; e = e.Parent)
                if (rel.AncestorType.IsInstanceOfType(e.BindingContext)) return e.BindingContext;
            ok = false;
            return null;
        }
        return explicitSource ?? _target.BindingContext;
    }

    (bool ok, object? value) Evaluate(bool subscribe)
    {
        var source = Source(out var ok);
        if (!ok) return (false, null);
        if (Binding is not Binding path)
        {
            // typed getter lambda: TypedBinding<TSource, TProperty>
            if (source == null) return (false, null);
            var getter = (Delegate)Binding.GetType().GetProperty("Getter")!.GetValue(Binding)!;
            if (!Binding.GetType().GetGenericArguments()[0].IsInstanceOfType(source)) return (false, null);
            // Only the source object itself is watched, and a change to any of its properties
            // re-runs the getter. Objects reached deeper inside the lambda are not followed,
            // unlike MAUI's compiled bindings, which listen along the path they read.
            if (subscribe && source is INotifyPropertyChanged npc) Subscribe(npc, null);
            try { return (true, getter.DynamicInvoke(source)); } catch { return (false, null); }
        }
        var segments = (path.Path ?? ".").Split('.', StringSplitOptions.RemoveEmptyEntries);
        object? current = source;
        for (int i = 0; i < segments.Length; i++)
        {
            if (current == null) return (false, null);
            var name = segments[i].Trim();
            if (subscribe && current is INotifyPropertyChanged n) Subscribe(n, name);
            var prop = current.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (prop == null) return (false, null);
            if (i == segments.Length - 1) { _leaf = current; _leafProp = prop; }
            current = prop.GetValue(current);
        }
        return (true, current);
    }

    void Subscribe(INotifyPropertyChanged source, string? name)
    {
        PropertyChangedEventHandler h = (_, e) =>
        {
            if (name == null || string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) Apply();
        };
        source.PropertyChanged += h;
        _unsubscribe.Add(() => source.PropertyChanged -= h);
    }

    void ResolveLeaf()
    {
        if (Binding is not Binding path) return;
        var segments = (path.Path ?? ".").Split('.', StringSplitOptions.RemoveEmptyEntries);
        object? current = Source(out var ok);
        if (!ok) return;
        for (int i = 0; i < segments.Length && current != null; i++)
        {
            var prop = current.GetType().GetProperty(segments[i].Trim(), BindingFlags.Public | BindingFlags.Instance);
            if (prop == null) return;
            if (i == segments.Length - 1) { _leaf = current; _leafProp = prop; return; }
            current = prop.GetValue(current);
        }
    }

    /// <summary>The target property changed by a user (or code): write it to the source when two-way.</summary>
    public void PushBack(object? value)
    {
        var mode = EffectiveMode(_property);
        if (mode is not (BindingMode.TwoWay or BindingMode.OneWayToSource)) return;
        if (_leafProp == null) ResolveLeaf();
        if (_leaf == null || _leafProp == null || !_leafProp.CanWrite) return;
        var (converter, parameter) = ConverterOf();
        if (converter != null) value = converter.ConvertBack(value, _leafProp.PropertyType, parameter, CultureInfo.CurrentUICulture);
        if (!ValueConverter.TryConvert(value, _leafProp.PropertyType, out var converted)) return;
        if (Equals(_leafProp.GetValue(_leaf), converted)) return;
        _leafProp.SetValue(_leaf, converted);
    }
}

public static class BindableObjectExtensions
{
    public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
        BindingMode mode = BindingMode.Default, IValueConverter? converter = null, string? stringFormat = null)
        => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));

    public static void SetBinding<TSource, TProperty>(this BindableObject self, BindableProperty targetProperty,
        Func<TSource, TProperty> getter, BindingMode mode = BindingMode.Default, IValueConverter? converter = null,
        object? converterParameter = null, string? stringFormat = null, object? source = null,
        object? fallbackValue = null, object? targetNullValue = null)
        => self.SetBinding(targetProperty, new TypedBinding<TSource, TProperty>(getter)
        {
            Mode = mode, Converter = converter, ConverterParameter = converterParameter, StringFormat = stringFormat,
            Source = source, FallbackValue = fallbackValue, TargetNullValue = targetNullValue
        });

    public static void SetAppTheme<T>(this BindableObject self, BindableProperty targetProperty, T light, T dark)
        => self.SetBinding(targetProperty, new AppThemeBinding { Light = light, Dark = dark });

    public static void SetAppThemeColor(this BindableObject self, BindableProperty targetProperty, Color? light, Color? dark)
        => self.SetAppTheme(targetProperty, light, dark);
}
