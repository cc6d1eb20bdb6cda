// Part of the .NET MAUI stand-in: the controls (Label, Button, Entry, Picker, ... ) and their bindable properties.
using System.Collections;
using System.Windows.Input;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Italic (2 in MAUI) is not defined in this stub, so only None and Bold can be set or parsed.
/// </summary>
[Flags] public enum FontAttributes { None = 0, Bold = 1 }

static class P
{
    public static BindableProperty Of<TOwner, T>(string name, object? def = null, BindingMode mode = BindingMode.OneWay, BindingPropertyChangedDelegate? changed = null)
        => BindableProperty.Create(name, typeof(T), typeof(TOwner), def, mode, propertyChanged: changed);
}

[ContentProperty(nameof(Text))]
public class Label : View
{
    public static readonly BindableProperty TextProperty = P.Of<Label, string>(nameof(Text));
    public static readonly BindableProperty FormattedTextProperty = P.Of<Label, FormattedString>(nameof(FormattedText), changed: (b, o, n) => ((Label)b).Adopt(n as Element));
    public static readonly BindableProperty TextColorProperty = P.Of<Label, Color>(nameof(TextColor));
    public static readonly BindableProperty FontSizeProperty = P.Of<Label, double>(nameof(FontSize), 14d);
    public static readonly BindableProperty FontAttributesProperty = P.Of<Label, FontAttributes>(nameof(FontAttributes));
    public static readonly BindableProperty FontFamilyProperty = P.Of<Label, string>(nameof(FontFamily));
    public static readonly BindableProperty HorizontalTextAlignmentProperty = P.Of<Label, TextAlignment>(nameof(HorizontalTextAlignment));
    public static readonly BindableProperty LineBreakModeProperty = P.Of<Label, LineBreakMode>(nameof(LineBreakMode), LineBreakMode.WordWrap);
    public static readonly BindableProperty PaddingProperty = P.Of<Label, Thickness>(nameof(Padding));

    public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public FormattedString? FormattedText { get => (FormattedString?)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }
    public Color? TextColor { get => (Color?)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty)!; set => SetValue(FontSizeProperty, value); }
    public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty)!; set => SetValue(FontAttributesProperty, value); }
    public string? FontFamily { get => (string?)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
    public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty)!; set => SetValue(HorizontalTextAlignmentProperty, value); }
    /// <summary>
    /// This is a plain property in this stub, so styles, setters, triggers and bindings cannot
    /// reach it. In MAUI it is backed by VerticalTextAlignmentProperty.
    /// </summary>
    public TextAlignment VerticalTextAlignment { get; set; } = TextAlignment.Center;
    public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty)!; set => SetValue(LineBreakModeProperty, value); }
    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty)!; set => SetValue(PaddingProperty, value); }

    internal override IEnumerable<BindableObject> Extras => FormattedText is { } f ? base.Extras.Append(f) : base.Extras;
}

[ContentProperty(nameof(Spans))]
public class FormattedString : Element
{
    readonly System.Collections.ObjectModel.ObservableCollection<Span> _spans = new();
    public FormattedString() => _spans.CollectionChanged += (_, e) => { foreach (Span s in e.NewItems ?? Array.Empty<Span>()) Adopt(s); };
    public IList<Span> Spans => _spans;
    internal override IEnumerable<Element> LogicalChildrenCore => _spans;
    public override string ToString() => string.Concat(_spans.Select(s => s.Text));
}

[ContentProperty(nameof(Text))]
public class Span : Element
{
    public static readonly BindableProperty TextProperty = P.Of<Span, string>(nameof(Text));
    public static readonly BindableProperty TextColorProperty = P.Of<Span, Color>(nameof(TextColor));
    public static readonly BindableProperty FontSizeProperty = P.Of<Span, double>(nameof(FontSize), 14d);
    public static readonly BindableProperty FontAttributesProperty = P.Of<Span, FontAttributes>(nameof(FontAttributes));
    public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public Color? TextColor { get => (Color?)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty)!; set => SetValue(FontSizeProperty, value); }
    public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty)!; set => SetValue(FontAttributesProperty, value); }
}

public class Button : View
{
    public static readonly BindableProperty TextProperty = P.Of<Button, string>(nameof(Text));
    public static readonly BindableProperty CommandProperty = P.Of<Button, ICommand>(nameof(Command));
    public static readonly BindableProperty CommandParameterProperty = P.Of<Button, object>(nameof(CommandParameter));
    public static readonly BindableProperty TextColorProperty = P.Of<Button, Color>(nameof(TextColor));
    public static readonly BindableProperty FontSizeProperty = P.Of<Button, double>(nameof(FontSize), 14d);
    public static readonly BindableProperty FontAttributesProperty = P.Of<Button, FontAttributes>(nameof(FontAttributes));
    public static readonly BindableProperty FontFamilyProperty = P.Of<Button, string>(nameof(FontFamily));
    public static readonly BindableProperty BorderColorProperty = P.Of<Button, Color>(nameof(BorderColor));
    public static readonly BindableProperty BorderWidthProperty = P.Of<Button, double>(nameof(BorderWidth), -1d);
    public static readonly BindableProperty CornerRadiusProperty = P.Of<Button, int>(nameof(CornerRadius), -1);
    public static readonly BindableProperty PaddingProperty = P.Of<Button, Thickness>(nameof(Padding));
    public static readonly BindableProperty ImageSourceProperty = P.Of<Button, ImageSource>(nameof(ImageSource));
    public static readonly BindableProperty ContentLayoutProperty = P.Of<Button, ButtonContentLayout>(nameof(ContentLayout));
    public static readonly BindableProperty LineBreakModeProperty = P.Of<Button, LineBreakMode>(nameof(LineBreakMode), LineBreakMode.NoWrap);

    public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    public object? CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
    public Color? TextColor { get => (Color?)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty)!; set => SetValue(FontSizeProperty, value); }
    public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty)!; set => SetValue(FontAttributesProperty, value); }
    public string? FontFamily { get => (string?)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
    public Color? BorderColor { get => (Color?)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
    public double BorderWidth { get => (double)GetValue(BorderWidthProperty)!; set => SetValue(BorderWidthProperty, value); }
    public int CornerRadius { get => (int)GetValue(CornerRadiusProperty)!; set => SetValue(CornerRadiusProperty, value); }
    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty)!; set => SetValue(PaddingProperty, value); }
    public ImageSource? ImageSource { get => (ImageSource?)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
    public ButtonContentLayout? ContentLayout { get => (ButtonContentLayout?)GetValue(ContentLayoutProperty); set => SetValue(ContentLayoutProperty, value); }
    public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty)!; set => SetValue(LineBreakModeProperty, value); }

    protected override bool IsEnabledCore => Command?.CanExecute(CommandParameter) ?? true;

    public event EventHandler? Clicked;

    /// <summary>A tap: Clicked, then the Command when it can execute.</summary>
    public void SendClicked()
    {
        if (!IsEnabled) return;
        // This stub raises Clicked before it checks and runs the Command. MAUI executes the
        // Command first and then raises Clicked, and it relies on IsEnabled instead of calling
        // CanExecute a second time.
        Clicked?.Invoke(this, EventArgs.Empty);
        if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
    }

    internal override IEnumerable<BindableObject> Extras => ImageSource is { } i ? base.Extras.Append(i) : base.Extras;

    public sealed class ButtonContentLayout
    {
        /// <summary>
        /// Only Left exists here; MAUI also defines Top, Right and Bottom.
        /// </summary>
        public enum ImagePosition { Left }
        public ButtonContentLayout(ImagePosition position, double spacing) { Position = position; Spacing = spacing; }
        public ImagePosition Position { get; }
        public double Spacing { get; }
    }
}

public class Keyboard
{
    readonly string _name;
    Keyboard(string name) => _name = name;
    public static Keyboard Default { get; } = new("Default");
    public static Keyboard Numeric { get; } = new("Numeric");
    public override string ToString() => _name;
}

public abstract class InputView : View
{
    public static readonly BindableProperty TextProperty = P.Of<InputView, string>(nameof(Text), null, BindingMode.TwoWay);
    public static readonly BindableProperty PlaceholderProperty = P.Of<InputView, string>(nameof(Placeholder));
    public static readonly BindableProperty TextColorProperty = P.Of<InputView, Color>(nameof(TextColor));
    public static readonly BindableProperty KeyboardProperty = P.Of<InputView, Keyboard>(nameof(Keyboard), Keyboard.Default);
    public static readonly BindableProperty MaxLengthProperty = P.Of<InputView, int>(nameof(MaxLength), int.MaxValue);
    public static readonly BindableProperty FontSizeProperty = P.Of<InputView, double>(nameof(FontSize), 14d);
    public static readonly BindableProperty FontFamilyProperty = P.Of<InputView, string>(nameof(FontFamily));
    public static readonly BindableProperty FontAttributesProperty = P.Of<InputView, FontAttributes>(nameof(FontAttributes));
    public static readonly BindableProperty HorizontalTextAlignmentProperty = P.Of<InputView, TextAlignment>(nameof(HorizontalTextAlignment));

    public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value is { } s && s.Length > MaxLength ? s[..MaxLength] : value); }
    public string? Placeholder { get => (string?)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
    public Color? TextColor { get => (Color?)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty)!; set => SetValue(KeyboardProperty, value); }
    public int MaxLength { get => (int)GetValue(MaxLengthProperty)!; set => SetValue(MaxLengthProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty)!; set => SetValue(FontSizeProperty, value); }
    public string? FontFamily { get => (string?)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
    public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty)!; set => SetValue(FontAttributesProperty, value); }
    public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty)!; set => SetValue(HorizontalTextAlignmentProperty, value); }
}

public class Entry : InputView
{
    public static readonly BindableProperty IsPasswordProperty = P.Of<Entry, bool>(nameof(IsPassword));
    public static readonly BindableProperty ReturnCommandProperty = P.Of<Entry, ICommand>(nameof(ReturnCommand));
    public static readonly BindableProperty ReturnTypeProperty = P.Of<Entry, ReturnType>(nameof(ReturnType));

    public bool IsPassword { get => (bool)GetValue(IsPasswordProperty)!; set => SetValue(IsPasswordProperty, value); }
    public ICommand? ReturnCommand { get => (ICommand?)GetValue(ReturnCommandProperty); set => SetValue(ReturnCommandProperty, value); }
    public ReturnType ReturnType { get => (ReturnType)GetValue(ReturnTypeProperty)!; set => SetValue(ReturnTypeProperty, value); }

    public event EventHandler? Completed;

    /// <summary>The user pressed the keyboard's return key.</summary>
    public void SendCompleted()
    {
        if (!IsEnabled) return;
        Completed?.Invoke(this, EventArgs.Empty);
        // ReturnCommand is always checked and run with null in this stub. MAUI passes the entry's
        // ReturnCommandParameter to both CanExecute and Execute.
        if (ReturnCommand?.CanExecute(null) == true) ReturnCommand.Execute(null);
    }
}

public enum EditorAutoSizeOption { Disabled, TextChanges }

public class Editor : InputView
{
    public static readonly BindableProperty AutoSizeProperty = P.Of<Editor, EditorAutoSizeOption>(nameof(AutoSize));
    public EditorAutoSizeOption AutoSize { get => (EditorAutoSizeOption)GetValue(AutoSizeProperty)!; set => SetValue(AutoSizeProperty, value); }
}

public class SearchBar : InputView { }

public class Picker : View
{
    public static readonly BindableProperty ItemsSourceProperty = P.Of<Picker, IList>(nameof(ItemsSource), changed: (b, _, _) => ((Picker)b).ItemsChanged());
    public static readonly BindableProperty SelectedIndexProperty = P.Of<Picker, int>(nameof(SelectedIndex), -1, BindingMode.TwoWay, (b, _, n) => ((Picker)b).IndexChanged((int)n));
    public static readonly BindableProperty SelectedItemProperty = P.Of<Picker, object>(nameof(SelectedItem), null, BindingMode.TwoWay, (b, _, n) => ((Picker)b).ItemChanged(n));
    public static readonly BindableProperty TitleProperty = P.Of<Picker, string>(nameof(Title));
    public static readonly BindableProperty TextColorProperty = P.Of<Picker, Color>(nameof(TextColor));
    public static readonly BindableProperty FontSizeProperty = P.Of<Picker, double>(nameof(FontSize), 14d);

    public IList? ItemsSource { get => (IList?)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty)!; set => SetValue(SelectedIndexProperty, value); }
    public object? SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public Color? TextColor { get => (Color?)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty)!; set => SetValue(FontSizeProperty, value); }

    /// <summary>The texts the picker lists (from ItemsSource).</summary>
    public IList<string> Items { get; } = new List<string>();

    /// <summary>
    /// Items is rebuilt only when ItemsSource itself is replaced. MAUI also follows
    /// INotifyCollectionChanged on the list, so adds and removes made in place go unseen in this
    /// stub.
    /// </summary>
    void ItemsChanged()
    {
        Items.Clear();
        foreach (var item in ItemsSource ?? Array.Empty<object>()) Items.Add(item?.ToString() ?? "");
        ItemChanged(SelectedItem);
    }

    void IndexChanged(int index)
    {
        var list = ItemsSource;
        if (list != null) SelectedItem = index >= 0 && index < list.Count ? list[index] : null;
    }

    void ItemChanged(object? item)
    {
        var index = ItemsSource?.IndexOf(item) ?? -1;
        if (index != SelectedIndex) SelectedIndex = index;
    }
}

public class DatePicker : View
{
    /// <summary>
    /// DateTime.Today is read once, when the type is first initialized, so every picker starts on
    /// that day even after midnight; MAUI works out the default for each picker when it is created.
    /// A Date set outside MinimumDate and MaximumDate is also kept as given here, while MAUI
    /// coerces it into that range.
    /// </summary>
    public static readonly BindableProperty DateProperty = P.Of<DatePicker, DateTime>(nameof(Date), DateTime.Today, BindingMode.TwoWay);
    public static readonly BindableProperty MinimumDateProperty = P.Of<DatePicker, DateTime>("MinimumDate", new DateTime(1900, 1, 1));
    public static readonly BindableProperty MaximumDateProperty = P.Of<DatePicker, DateTime>("MaximumDate", new DateTime(2100, 12, 31));
    public static readonly BindableProperty TextColorProperty = P.Of<DatePicker, Color>(nameof(TextColor));
    public static readonly BindableProperty FontSizeProperty = P.Of<DatePicker, double>(nameof(FontSize), 14d);

    public DateTime Date { get => (DateTime)GetValue(DateProperty)!; set => SetValue(DateProperty, value); }
    public Color? TextColor { get => (Color?)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty)!; set => SetValue(FontSizeProperty, value); }
}

public class CheckBox : View
{
    public static readonly BindableProperty IsCheckedProperty = P.Of<CheckBox, bool>(nameof(IsChecked), false, BindingMode.TwoWay);
    public static readonly BindableProperty ColorProperty = P.Of<CheckBox, Color>(nameof(Color));
    public bool IsChecked { get => (bool)GetValue(IsCheckedProperty)!; set => SetValue(IsCheckedProperty, value); }
    public Color? Color { get => (Color?)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
}

public class ActivityIndicator : View
{
    public static readonly BindableProperty IsRunningProperty = P.Of<ActivityIndicator, bool>(nameof(IsRunning));
    public static readonly BindableProperty ColorProperty = P.Of<ActivityIndicator, Color>(nameof(Color));
    public bool IsRunning { get => (bool)GetValue(IsRunningProperty)!; set => SetValue(IsRunningProperty, value); }
    public Color? Color { get => (Color?)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
}

public class BoxView : View
{
    public static readonly BindableProperty ColorProperty = P.Of<BoxView, Color>(nameof(Color));
    public static readonly BindableProperty CornerRadiusProperty = P.Of<BoxView, CornerRadius>(nameof(CornerRadius));
    public Color? Color { get => (Color?)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty)!; set => SetValue(CornerRadiusProperty, value); }
}

public class Image : View
{
    public static readonly BindableProperty SourceProperty = P.Of<Image, ImageSource>(nameof(Source));
    public static readonly BindableProperty AspectProperty = P.Of<Image, Aspect>(nameof(Aspect));
    public ImageSource? Source { get => (ImageSource?)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    public Aspect Aspect { get => (Aspect)GetValue(AspectProperty)!; set => SetValue(AspectProperty, value); }
}

[ContentProperty(nameof(Content))]
public class ContentView : View
{
    public static readonly BindableProperty ContentProperty = P.Of<ContentView, View>(nameof(Content), changed: (b, o, n) =>
    {
        ((ContentView)b).Release(o as Element);
        ((ContentView)b).Adopt(n as Element);
    });
    public static readonly BindableProperty PaddingProperty = P.Of<ContentView, Thickness>(nameof(Padding));
    public View? Content { get => (View?)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty)!; set => SetValue(PaddingProperty, value); }
    internal override IEnumerable<Element> LogicalChildrenCore => Content is { } c ? new[] { c } : Array.Empty<Element>();
}

public class Frame : ContentView
{
    public static readonly BindableProperty BorderColorProperty = P.Of<Frame, Color>(nameof(BorderColor));
    public static readonly BindableProperty CornerRadiusProperty = P.Of<Frame, float>(nameof(CornerRadius), -1f);
    public static readonly BindableProperty HasShadowProperty = P.Of<Frame, bool>(nameof(HasShadow), true);
    public static readonly BindableProperty IsClippedToBoundsProperty = P.Of<Frame, bool>(nameof(IsClippedToBounds));
    public Frame() => SetDefaultValue(PaddingProperty, new Thickness(20));
    public Color? BorderColor { get => (Color?)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
    public float CornerRadius { get => (float)GetValue(CornerRadiusProperty)!; set => SetValue(CornerRadiusProperty, value); }
    public bool HasShadow { get => (bool)GetValue(HasShadowProperty)!; set => SetValue(HasShadowProperty, value); }
    public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty)!; set => SetValue(IsClippedToBoundsProperty, value); }
}

[ContentProperty(nameof(Content))]
public class Border : View
{
    public static readonly BindableProperty ContentProperty = P.Of<Border, View>(nameof(Content), changed: (b, o, n) =>
    {
        ((Border)b).Release(o as Element);
        ((Border)b).Adopt(n as Element);
    });
    public static readonly BindableProperty PaddingProperty = P.Of<Border, Thickness>(nameof(Padding));
    public static readonly BindableProperty StrokeProperty = P.Of<Border, Brush>(nameof(Stroke));
    public static readonly BindableProperty StrokeThicknessProperty = P.Of<Border, double>(nameof(StrokeThickness), 1d);
    public static readonly BindableProperty StrokeShapeProperty = P.Of<Border, Shape>(nameof(StrokeShape));
    public View? Content { get => (View?)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty)!; set => SetValue(PaddingProperty, value); }
    public Brush? Stroke { get => (Brush?)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
    public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty)!; set => SetValue(StrokeThicknessProperty, value); }
    public Shape? StrokeShape { get => (Shape?)GetValue(StrokeShapeProperty); set => SetValue(StrokeShapeProperty, value); }
    internal override IEnumerable<Element> LogicalChildrenCore => Content is { } c ? new[] { c } : Array.Empty<Element>();
}

[ContentProperty(nameof(Content))]
public class ScrollView : ContentView
{
    public static readonly BindableProperty OrientationProperty = P.Of<ScrollView, ScrollOrientation>(nameof(Orientation));
    public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = P.Of<ScrollView, ScrollBarVisibility>(nameof(HorizontalScrollBarVisibility));
    public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty)!; set => SetValue(OrientationProperty, value); }
    public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty)!; set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
}

public class RefreshView : ContentView
{
    // turning true (the user's pull, or the bound value) runs the Command
    public static readonly BindableProperty IsRefreshingProperty = P.Of<RefreshView, bool>(nameof(IsRefreshing), false, BindingMode.TwoWay,
        (b, _, n) => { if ((bool)n && ((RefreshView)b).Command is { } c && c.CanExecute(null)) c.Execute(null); });
    public static readonly BindableProperty CommandProperty = P.Of<RefreshView, ICommand>(nameof(Command));
    public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty)!; set => SetValue(IsRefreshingProperty, value); }
    public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
}

public static class ToolTipProperties
{
    public static readonly BindableProperty TextProperty = BindableProperty.CreateAttached("Text", typeof(string), typeof(ToolTipProperties), null);
    public static void SetText(BindableObject b, string? value) => b.SetValue(TextProperty, value);
}

public static class SemanticProperties
{
    public static readonly BindableProperty DescriptionProperty = BindableProperty.CreateAttached("Description", typeof(string), typeof(SemanticProperties), null);
    public static string? GetDescription(BindableObject b) => (string?)b.GetValue(DescriptionProperty);
}
