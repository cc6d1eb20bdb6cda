// Part of the .NET MAUI stand-in: templates, CollectionView (one realized element per item), gestures, commands, images, brushes, shapes, animations.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public class ElementTemplate
    {
        public Func<object>? LoadTemplate { get; set; }
        public object CreateContent() => LoadTemplate?.Invoke() ?? throw new InvalidOperationException("The template has no LoadTemplate.");
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Func<object> loadTemplate) => LoadTemplate = loadTemplate;
        public DataTemplate(Type type)
        {
            Type = type;
            LoadTemplate = () => Activator.CreateInstance(type)!;
        }

        /// <summary>The type given to DataTemplate(Type) (Shell creates such pages through the app's services).</summary>
        internal Type? Type { get; }
    }

    /// <summary>
    /// This stub has only None. MAUI's SelectionMode also has Single and Multiple.
    /// </summary>
    public enum SelectionMode { None }

    public abstract class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).SourceChanged((IEnumerable?)o, (IEnumerable?)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null,
            propertyChanged: (b, _, _) => ((ItemsView)b).Realize());
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create(nameof(EmptyView), typeof(object), typeof(ItemsView), null,
            propertyChanged: (b, _, _) => ((ItemsView)b).Realize());

        readonly List<Element> _realized = new();
        View? _empty;

        public IEnumerable? ItemsSource { get => (IEnumerable?)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate? ItemTemplate { get => (DataTemplate?)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object? EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }

        void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => Realize();

        void SourceChanged(IEnumerable? oldSource, IEnumerable? newSource)
        {
            if (oldSource is INotifyCollectionChanged o) o.CollectionChanged -= OnCollectionChanged;
            if (newSource is INotifyCollectionChanged n) n.CollectionChanged += OnCollectionChanged;
            Realize();
        }

        /// <summary>
        /// Each change of source, template, empty view or collection contents discards every item
        /// view and builds one per item again. MAUI's CollectionView virtualizes its items and does
        /// not rebuild them all on each change.
        /// </summary>
        void Realize()
        {
            foreach (var e in _realized) Release(e);
            _realized.Clear();
            Release(_empty);
            _empty = null;
            foreach (var item in ItemsSource ?? Array.Empty<object>())
            {
                var view = ItemTemplate?.CreateContent() as Element ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                _realized.Add(view);
                Adopt(view);
            }
            if (_realized.Count == 0 && EmptyView != null)
            {
                _empty = EmptyView as View ?? new Label { Text = EmptyView.ToString() };
                Adopt(_empty);
            }
        }

        internal override IEnumerable<Element> LogicalChildrenCore => _empty != null ? _realized.Append(_empty) : _realized;
    }

    public class SelectableItemsView : ItemsView
    {
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SelectableItemsView), SelectionMode.None);

        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty)!; set => SetValue(SelectionModeProperty, value); }
    }

    public class CollectionView : SelectableItemsView { }

    public interface IGestureRecognizer { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    /// <summary>
    /// This stub's TappedEventArgs carries no data. MAUI's TappedEventArgs has a Parameter holding
    /// the recognizer's CommandParameter.
    /// </summary>
    public class TappedEventArgs : EventArgs { }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);
        public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object? CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public event EventHandler<TappedEventArgs>? Tapped;

        /// <summary>The user tapped the view this recognizer is on.</summary>
        public void SendTapped(View sender)
        {
            Tapped?.Invoke(sender, new TappedEventArgs());
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }

    public class Command : ICommand
    {
        readonly Action<object?> _execute;
        readonly Func<object?, bool>? _canExecute;
        public Command(Action execute) : this(_ => execute()) { }
        public Command(Action execute, Func<bool> canExecute) : this(_ => execute(), _ => canExecute()) { }
        public Command(Action<object?> execute, Func<object?, bool>? canExecute = null) { _execute = execute; _canExecute = canExecute; }
        /// <summary>
        /// This event is never raised in this stub, which has no ChangeCanExecute method. MAUI's
        /// Command raises it through that method.
        /// </summary>
        public event EventHandler? CanExecuteChanged;
        public bool CanExecute(object? parameter) => _canExecute?.Invoke(parameter) ?? true;
        public void Execute(object? parameter) => _execute(parameter);
    }

    public sealed class Command<T> : Command
    {
        /// <summary>
        /// The parameter is cast straight to T, so a null or wrongly typed parameter throws. MAUI's
        /// Command&lt;T&gt; checks the parameter type first, skipping Execute and answering false
        /// from CanExecute.
        /// </summary>
        public Command(Action<T> execute) : base(o => execute((T)o!)) { }
        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute((T)o!), o => canExecute((T)o!)) { }
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        /// <summary>
        /// In this stub every string becomes a FileImageSource. MAUI turns a string that is an
        /// absolute non-file URI into a UriImageSource instead.
        /// </summary>
        public static implicit operator ImageSource(string source) => FromFile(source);
    }

    public sealed class FileImageSource : ImageSource
    {
        public string? File { get; set; }
        public override string ToString() => File ?? "";
    }

    public sealed class FontImageSource : ImageSource
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(FontImageSource), null);
        public static readonly BindableProperty GlyphProperty = BindableProperty.Create(nameof(Glyph), typeof(string), typeof(FontImageSource), null);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(FontImageSource), null);
        public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(double), typeof(FontImageSource), 30d);
        public Color? Color { get => (Color?)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public string? Glyph { get => (string?)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
        public string? FontFamily { get => (string?)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double Size { get => (double)GetValue(SizeProperty)!; set => SetValue(SizeProperty, value); }
    }

    public abstract class Brush : Element
    {
        public static implicit operator Brush(Color color) => new SolidColorBrush(color);
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) => Color = color;
        public Color? Color { get; set; }
    }

    public interface IAnimatable { }

    /// <summary>An animation runs to its end values at once when committed.</summary>
    public class Animation : IEnumerable
    {
        readonly List<Animation> _children = new();
        readonly Action<double>? _callback;
        readonly double _end;

        public Animation() { }
        public Animation(Action<double> callback, double start = 0, double end = 1) { _callback = callback; _end = end; }

        /// <summary>
        /// The beginAt and finishAt fractions are ignored here, and on Commit every child jumps
        /// straight to its end value. MAUI runs each child only within that slice of the parent's
        /// length.
        /// </summary>
        public void Add(double beginAt, double finishAt, Animation animation) => _children.Add(animation);

        public void Commit(IAnimatable owner, string name, uint rate = 16, uint length = 250)
        {
            _callback?.Invoke(_end);
            foreach (var c in _children) c.Commit(owner, name, rate, length);
        }

        public IEnumerator GetEnumerator() => _children.GetEnumerator();
    }

}

namespace Microsoft.Maui.Controls.Shapes
{
    public abstract class Shape : View { }

    public sealed class RoundRectangle : Shape
    {
        /// <summary>
        /// This is a plain property in this stub, so it cannot be bound or styled. MAUI backs
        /// RoundRectangle's CornerRadius with a bindable property.
        /// </summary>
        public CornerRadius CornerRadius { get; set; }
    }
}
