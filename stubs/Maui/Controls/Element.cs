// Part of the .NET MAUI stand-in: Element (parent, handler, visual children, names), VisualElement and View.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Element, VisualElement and View keep a parent tree in which setting Parent passes the binding
/// context down. Once the new parent's handler has a MauiContext, setting Parent also gives this
/// element and each element below it a plain ElementHandler on that context. In MAUI, by contrast,
/// platform code creates handlers when native views are realized, not when a parent is set. Gesture
/// recognizers and other extra children follow the binding context and receive handlers, but are
/// not shown. Width only mirrors WidthRequest, since nothing here runs a layout pass.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class ContentPropertyAttribute : Attribute
{
    public ContentPropertyAttribute(string name) => Name = name;
    public string Name { get; }
}

public abstract class Element : BindableObject, IElement
{
    Element? _parent;
    IElementHandler? _handler;

    public Element? Parent
    {
        get => _parent;
        set
        {
            if (_parent == value) return;
            var hadHandler = _parent?.Handler != null;
            _parent = value;
            SetInheritedBindingContext(value?.BindingContext);
            if (value?.Handler?.MauiContext is { } ctx) SetHandlerTree(ctx);
            else if (value == null && hadHandler) SetHandlerTree(null);
            foreach (var e in Descendants(this)) e.ApplyRelativeBindings();
        }
    }

    public IElementHandler? Handler
    {
        get => _handler;
        set
        {
            if (_handler == value) return;
            _handler = value;
            OnHandlerChanged();
        }
    }

    protected virtual void OnHandlerChanged() { }

    /// <summary>Gives this element and all below it a handler on the given context (or removes them).</summary>
    internal void SetHandlerTree(IMauiContext? context)
    {
        if (context == null) Handler = null;
        else if (Handler?.MauiContext != context) Handler = new ElementHandler(context);
        foreach (var c in LogicalChildrenCore.Concat(ExtraChildren.OfType<Element>())) c.SetHandlerTree(context);
    }

    /// <summary>The children the element shows (content, layout children, realized items, current page...).</summary>
    internal virtual IEnumerable<Element> LogicalChildrenCore => Array.Empty<Element>();

    public IReadOnlyList<Element> LogicalChildren => LogicalChildrenCore.ToList();

    internal static IEnumerable<Element> Descendants(Element root)
    {
        yield return root;
        foreach (var c in root.LogicalChildrenCore.Concat(root.ExtraChildren.OfType<Element>()))
            foreach (var d in Descendants(c)) yield return d;
    }

    /// <summary>Makes child a child of this element (parent, inherited context, handler).</summary>
    internal void Adopt(Element? child)
    {
        if (child == null) return;
        child.Parent = this;
    }

    internal void Release(Element? child)
    {
        if (child == null || child.Parent != this) return;
        child.Parent = null;
    }

    protected override void OnBindingContextChanged()
    {
        foreach (var c in LogicalChildrenCore) c.SetInheritedBindingContext(BindingContext);
        foreach (var g in ExtraChildren) g.SetInheritedBindingContext(BindingContext);
        base.OnBindingContextChanged();
    }

    /// <summary>Elements that follow this one's binding context but are not shown (gesture recognizers, image sources).</summary>
    internal virtual IEnumerable<BindableObject> ExtraChildren => Array.Empty<BindableObject>();

    public object? FindByName(string name)
    {
        for (Element? e = this; e != null; e = e.Parent)
            if (NameScope.GetNameScope(e) is { } scope) return scope.FindByName(name);
        return null;
    }
}

public static class NameScopeExtensions
{
    public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name)!;
}

public abstract class NavigableElement : Element
{
    INavigation? _navigation;
    public INavigation Navigation => _navigation ??= new NavigationProxy(this);
}

public class VisualElement : NavigableElement, IView, IAnimatable
{
    ResourceDictionary? _resources;
    ObservableCollection<TriggerBase>? _triggers;

    public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
    public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
    public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
    public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), null);
    public static readonly BindableProperty BackgroundProperty = BindableProperty.Create(nameof(Background), typeof(Brush), typeof(VisualElement), null);
    public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
    public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
    public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
    public static readonly BindableProperty MaximumWidthRequestProperty = BindableProperty.Create(nameof(MaximumWidthRequest), typeof(double), typeof(VisualElement), double.PositiveInfinity);
    public static readonly BindableProperty MaximumHeightRequestProperty = BindableProperty.Create(nameof(MaximumHeightRequest), typeof(double), typeof(VisualElement), double.PositiveInfinity);
    public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
        propertyChanged: (b, o, n) => ((VisualElement)b).StyleChanged((Style?)o, (Style?)n));
    public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);
    public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(VisualElement), 0d);

    public bool IsVisible { get => (bool)GetValue(IsVisibleProperty)!; set => SetValue(IsVisibleProperty, value); }
    public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty)! && IsEnabledCore; set => SetValue(IsEnabledProperty, value); }
    protected virtual bool IsEnabledCore => true;
    public double Opacity { get => (double)GetValue(OpacityProperty)!; set => SetValue(OpacityProperty, value); }
    public Color? BackgroundColor { get => (Color?)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
    public Brush? Background { get => (Brush?)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
    public double WidthRequest { get => (double)GetValue(WidthRequestProperty)!; set => SetValue(WidthRequestProperty, value); }
    public double HeightRequest { get => (double)GetValue(HeightRequestProperty)!; set => SetValue(HeightRequestProperty, value); }
    public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty)!; set => SetValue(MinimumHeightRequestProperty, value); }
    public double MaximumWidthRequest { get => (double)GetValue(MaximumWidthRequestProperty)!; set => SetValue(MaximumWidthRequestProperty, value); }
    public double MaximumHeightRequest { get => (double)GetValue(MaximumHeightRequestProperty)!; set => SetValue(MaximumHeightRequestProperty, value); }
    public Style? Style { get => (Style?)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
    public double Scale { get => (double)GetValue(ScaleProperty)!; set => SetValue(ScaleProperty, value); }
    public double Rotation { get => (double)GetValue(RotationProperty)!; set => SetValue(RotationProperty, value); }

    /// <summary>The laid-out width: the requested one (-1 when none), as there is no layout pass here.</summary>
    public double Width => WidthRequest;

    public ResourceDictionary Resources
    {
        get => _resources ??= new ResourceDictionary();
        set => _resources = value;
    }

    public IList<TriggerBase> Triggers
    {
        get
        {
            if (_triggers == null)
            {
                _triggers = new ObservableCollection<TriggerBase>();
                _triggers.CollectionChanged += (_, e) =>
                {
                    foreach (TriggerBase t in e.OldItems ?? Array.Empty<TriggerBase>()) t.DetachFrom(this);
                    foreach (TriggerBase t in e.NewItems ?? Array.Empty<TriggerBase>()) t.AttachTo(this);
                };
            }
            return _triggers;
        }
    }

    void StyleChanged(Style? oldStyle, Style? newStyle)
    {
        oldStyle?.UnapplyFrom(this);
        newStyle?.ApplyTo(this);
    }

    internal virtual IEnumerable<BindableObject> Extras => Array.Empty<BindableObject>();
    internal override IEnumerable<BindableObject> ExtraChildren => Extras;
}

public class View : VisualElement
{
    public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
    public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
    public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

    readonly ObservableCollection<IGestureRecognizer> _gestures = new();

    public View()
    {
        _gestures.CollectionChanged += (_, e) =>
        {
            // Recognizers are given a Parent only when added; removing one leaves its Parent set,
            // whereas MAUI sets a removed recognizer's Parent back to null.
            foreach (var g in e.NewItems?.OfType<GestureRecognizer>() ?? Enumerable.Empty<GestureRecognizer>())
            {
                g.Parent = this;
            }
        };
    }

    public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty)!; set => SetValue(HorizontalOptionsProperty, value); }
    public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty)!; set => SetValue(VerticalOptionsProperty, value); }
    public Thickness Margin { get => (Thickness)GetValue(MarginProperty)!; set => SetValue(MarginProperty, value); }
    public IList<IGestureRecognizer> GestureRecognizers => _gestures;

    internal override IEnumerable<BindableObject> Extras => _gestures.OfType<BindableObject>();
}
