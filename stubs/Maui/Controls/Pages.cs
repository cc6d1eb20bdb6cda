// Part of the .NET MAUI stand-in: Application, Window, Page, ContentPage, NavigationPage and page navigation.
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls;

public enum AppTheme { Unspecified, Light, Dark }

public class AppThemeChangedEventArgs : EventArgs
{
    public AppThemeChangedEventArgs(AppTheme appTheme) => RequestedTheme = appTheme;
    public AppTheme RequestedTheme { get; }
}

public class Application : Element, IApplication, IResourcesProvider
{
    static Application? _current;
    readonly List<Window> _windows = new();
    ResourceDictionary? _resources;
    AppTheme _userTheme;
    AppTheme _platformTheme = AppTheme.Light;

    public Application() => _current = this;

    public static Application? Current { get => _current; set => _current = value; }

    internal static event Action? ThemeChanged;

    public IReadOnlyList<Window> Windows => _windows;
    public bool IsResourcesCreated => _resources != null;
    public ResourceDictionary Resources { get => _resources ??= new ResourceDictionary(); set => _resources = value; }

    public Page? MainPage
    {
        get => _windows.FirstOrDefault()?.Page;
        set { if (_windows.Count > 0) _windows[0].Page = value; }
    }

    public AppTheme UserAppTheme
    {
        get => _userTheme;
        set { var old = RequestedTheme; _userTheme = value; ThemeMaybeChanged(old); }
    }

    public AppTheme PlatformAppTheme
    {
        get => _platformTheme;
        set { var old = RequestedTheme; _platformTheme = value; ThemeMaybeChanged(old); }
    }

    public AppTheme RequestedTheme => _userTheme != AppTheme.Unspecified ? _userTheme : _platformTheme;

    public event EventHandler<AppThemeChangedEventArgs>? RequestedThemeChanged;

    void ThemeMaybeChanged(AppTheme old)
    {
        if (old == RequestedTheme) return;
        ThemeChanged?.Invoke();
        RequestedThemeChanged?.Invoke(this, new AppThemeChangedEventArgs(RequestedTheme));
    }

    protected virtual Window CreateWindow(IActivationState? activationState)
        => throw new NotImplementedException("Either set MainPage or override CreateWindow.");

    /// <summary>What the platform does at start: the app gets its services, then its window is created and opened.</summary>
    IWindow IApplication.CreateWindow(IActivationState? activationState)
    {
        if (Handler == null && (activationState?.Context ?? (IPlatformApplication.Current?.Services is { } s ? new MauiContext(s) : null)) is { } ctx)
            Handler = new ElementHandler(ctx, this);
        var window = CreateWindow(activationState);
        OpenWindow(window);
        return window;
    }

    public void OpenWindow(Window window)
    {
        if (_windows.Contains(window)) return;
        _windows.Add(window);
        Adopt(window);
        window.Page?.SendAppearing();
    }

    public void CloseWindow(Window window)
    {
        if (!_windows.Remove(window)) return;
        window.Page?.SendDisappearing();
        Release(window);
    }

    internal override IEnumerable<Element> LogicalChildrenCore => _windows;
}

public class Window : NavigableElement, IWindow
{
    public static readonly BindableProperty PageProperty = BindableProperty.Create(nameof(Page), typeof(Page), typeof(Window), null,
        propertyChanged: (b, o, n) => ((Window)b).PageChanged((Page?)o, (Page?)n));
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Window), null);

    readonly List<Page> _modals = new();

    public Window() { }
    public Window(Page page) => Page = page;

    public Page? Page { get => (Page?)GetValue(PageProperty); set => SetValue(PageProperty, value); }
    public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

    /// <summary>Pages pushed modally over Page, newest last.</summary>
    public IReadOnlyList<Page> ModalStack => _modals;

    /// <summary>The element that has the keyboard focus.</summary>
    public VisualElement? FocusedElement { get; internal set; }

    bool IsOpen => Parent is Application;

    void PageChanged(Page? oldPage, Page? newPage)
    {
        if (oldPage != null) { if (IsOpen) oldPage.SendDisappearing(); Release(oldPage); }
        if (newPage != null) { Adopt(newPage); if (IsOpen) newPage.SendAppearing(); }
        DeviceHost.NotifyChanged();
    }

    internal async Task PushModalAsync(Page page)
    {
        (_modals.LastOrDefault() ?? Page)?.SendDisappearing();
        _modals.Add(page);
        Adopt(page);
        page.SendAppearing();
        DeviceHost.NotifyChanged();
        await Task.CompletedTask;
    }

    internal Task<Page?> PopModalAsync()
    {
        var top = _modals.LastOrDefault();
        if (top == null) return Task.FromResult<Page?>(null);
        top.SendDisappearing();
        _modals.Remove(top);
        Release(top);
        (_modals.LastOrDefault() ?? Page)?.SendAppearing();
        DeviceHost.NotifyChanged();
        return Task.FromResult<Page?>(top);
    }

    internal override IEnumerable<Element> LogicalChildrenCore => (Page is { } p ? new Element[] { p } : Array.Empty<Element>()).Concat(_modals);
}

public interface INavigation
{
    IReadOnlyList<Page> NavigationStack { get; }
    IReadOnlyList<Page> ModalStack { get; }
    Task PushAsync(Page page);
    Task PushAsync(Page page, bool animated);
    Task<Page?> PopAsync();
    Task<Page?> PopAsync(bool animated);
    Task PopToRootAsync();
    Task PushModalAsync(Page page);
    Task PushModalAsync(Page page, bool animated);
    Task<Page?> PopModalAsync();
    Task<Page?> PopModalAsync(bool animated);
}

/// <summary>An element's Navigation: the nearest NavigationPage or Shell stack, and the window's modal stack.</summary>
sealed class NavigationProxy : INavigation
{
    readonly Element _owner;
    public NavigationProxy(Element owner) => _owner = owner;

    IStackNavigator? Stack()
    {
        for (var e = _owner; e != null; e = e.Parent)
            if (e is IStackNavigator n) return n;
        return null;
    }

    Window? Window()
    {
        for (var e = _owner; e != null; e = e.Parent)
            if (e is Window w) return w;
        return Application.Current?.Windows.FirstOrDefault();
    }

    public IReadOnlyList<Page> NavigationStack => Stack()?.Stack ?? (_owner is Page p ? new[] { p } : Array.Empty<Page>());
    public IReadOnlyList<Page> ModalStack => Window()?.ModalStack ?? Array.Empty<Page>();
    public Task PushAsync(Page page) => PushAsync(page, true);
    public Task PushAsync(Page page, bool animated)
        => Stack()?.PushAsync(page) ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
    public Task<Page?> PopAsync() => PopAsync(true);
    public Task<Page?> PopAsync(bool animated) => Stack()?.PopAsync() ?? Task.FromResult<Page?>(null);
    public async Task PopToRootAsync()
    {
        var s = Stack();
        while (s != null && s.Stack.Count > 1) await s.PopAsync();
    }
    public Task PushModalAsync(Page page) => PushModalAsync(page, true);
    public Task PushModalAsync(Page page, bool animated) => Window()?.PushModalAsync(page) ?? Task.CompletedTask;
    public Task<Page?> PopModalAsync() => PopModalAsync(true);
    public Task<Page?> PopModalAsync(bool animated) => Window()?.PopModalAsync() ?? Task.FromResult<Page?>(null);
}

interface IStackNavigator
{
    IReadOnlyList<Page> Stack { get; }
    Task PushAsync(Page page);
    Task<Page?> PopAsync();
}

public class NavigatedToEventArgs : EventArgs
{
    public NavigatedToEventArgs(Page? previousPage) => PreviousPage = previousPage;
    public Page? PreviousPage { get; }
}

public class NavigatedFromEventArgs : EventArgs
{
    public NavigatedFromEventArgs(Page? destinationPage) => DestinationPage = destinationPage;
    public Page? DestinationPage { get; }
}

public class Page : VisualElement
{
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
    public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);
    public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));
    public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);

    public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public bool IsBusy { get => (bool)GetValue(IsBusyProperty)!; set => SetValue(IsBusyProperty, value); }
    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty)!; set => SetValue(PaddingProperty, value); }
    public ImageSource? IconImageSource { get => (ImageSource?)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }

    /// <summary>True between the page's Appearing and Disappearing.</summary>
    public bool IsShown { get; private set; }

    public event EventHandler? Appearing;
    public event EventHandler? Disappearing;
    public event EventHandler<NavigatedToEventArgs>? NavigatedTo;

    protected virtual void OnAppearing() { }
    protected virtual void OnDisappearing() { }
    protected virtual void OnNavigatedTo(NavigatedToEventArgs args) { }
    protected virtual void OnNavigatedFrom(NavigatedFromEventArgs args) { }
    protected virtual bool OnBackButtonPressed() => false;

    /// <summary>The page (or the page it currently shows) comes on screen.</summary>
    public void SendAppearing()
    {
        if (IsShown) return;
        IsShown = true;
        OnAppearing();
        Appearing?.Invoke(this, EventArgs.Empty);
        ShownChild?.SendAppearing();
    }

    public void SendDisappearing()
    {
        if (!IsShown) return;
        IsShown = false;
        ShownChild?.SendDisappearing();
        OnDisappearing();
        Disappearing?.Invoke(this, EventArgs.Empty);
    }

    internal void SendNavigatedTo(Page? previous)
    {
        OnNavigatedTo(new NavigatedToEventArgs(previous));
        NavigatedTo?.Invoke(this, new NavigatedToEventArgs(previous));
    }

    internal void SendNavigatedFrom(Page? destination) => OnNavigatedFrom(new NavigatedFromEventArgs(destination));

    public bool SendBackButtonPressed() => OnBackButtonPressed();

    /// <summary>The page a container page (NavigationPage, Shell) currently shows.</summary>
    internal virtual Page? ShownChild => null;

    public Task DisplayAlert(string title, string message, string cancel)
        => DeviceHost.Alert?.Invoke(this, title, message, null, cancel) ?? Task.CompletedTask;

    public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        => DeviceHost.Alert?.Invoke(this, title, message, accept, cancel) ?? Task.FromResult(false);

    public Task<string?> DisplayActionSheet(string? title, string? cancel, string? destruction, params string[] buttons)
        => DeviceHost.ActionSheet?.Invoke(this, title, cancel, destruction, buttons) ?? Task.FromResult(cancel);
}

[ContentProperty(nameof(Content))]
public class ContentPage : Page
{
    public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
        propertyChanged: (b, o, n) => { ((ContentPage)b).Release(o as Element); ((ContentPage)b).Adopt(n as Element); DeviceHost.NotifyChanged(); });
    public View? Content { get => (View?)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    internal override IEnumerable<Element> LogicalChildrenCore => Content is { } c ? new[] { c } : Array.Empty<Element>();
}

public class NavigationPage : Page, IStackNavigator
{
    public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
    public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
    public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), null);
    public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), null);

    readonly List<Page> _stack = new();

    public NavigationPage() { }
    public NavigationPage(Page root) => Push(root);

    public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty)!;
    public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
    public static bool GetHasBackButton(BindableObject page) => (bool)page.GetValue(HasBackButtonProperty)!;
    public static void SetHasBackButton(BindableObject page, bool value) => page.SetValue(HasBackButtonProperty, value);

    public Color? BarBackgroundColor { get => (Color?)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
    public Color? BarTextColor { get => (Color?)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }

    public Page? CurrentPage => _stack.LastOrDefault();
    public Page? RootPage => _stack.FirstOrDefault();
    IReadOnlyList<Page> IStackNavigator.Stack => _stack;
    internal override Page? ShownChild => CurrentPage;
    internal override IEnumerable<Element> LogicalChildrenCore => CurrentPage is { } p ? new[] { p } : Array.Empty<Element>();

    public event EventHandler<NavigationEventArgs>? Pushed;
    public event EventHandler<NavigationEventArgs>? Popped;

    void Push(Page page)
    {
        _stack.Add(page);
        Adopt(page);
    }

    public Task PushAsync(Page page) => PushAsync(page, true);

    public Task PushAsync(Page page, bool animated)
    {
        var previous = CurrentPage;
        if (IsShown) previous?.SendDisappearing();
        Push(page);
        if (IsShown) page.SendAppearing();
        previous?.SendNavigatedFrom(page);
        page.SendNavigatedTo(previous);
        Pushed?.Invoke(this, new NavigationEventArgs(page));
        DeviceHost.NotifyChanged();
        return Task.CompletedTask;
    }

    public Task<Page?> PopAsync() => PopAsync(true);

    public Task<Page?> PopAsync(bool animated)
    {
        if (_stack.Count <= 1) return Task.FromResult<Page?>(null);
        var top = _stack[^1];
        if (IsShown) top.SendDisappearing();
        _stack.RemoveAt(_stack.Count - 1);
        Release(top);
        if (IsShown) CurrentPage?.SendAppearing();
        top.SendNavigatedFrom(CurrentPage);
        CurrentPage?.SendNavigatedTo(top);
        Popped?.Invoke(this, new NavigationEventArgs(top));
        DeviceHost.NotifyChanged();
        return Task.FromResult<Page?>(top);
    }
}

public class NavigationEventArgs : EventArgs
{
    public NavigationEventArgs(Page page) => Page = page;
    public Page Page { get; }
}

public class MenuItem : Element
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(MenuItem), null);
    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem), null);
    public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public System.Windows.Input.ICommand? Command { get => (System.Windows.Input.ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    public object? CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
    public ImageSource? IconImageSource { get; set; }
    public event EventHandler? Clicked;

    public void SendClicked()
    {
        Clicked?.Invoke(this, EventArgs.Empty);
        if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
    }
}
