// Part of the .NET MAUI stand-in: Application, Window, Page, ContentPage, NavigationPage and page navigation.
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Imitates MAUI's application, window and page types. An Application opens Windows, each Window
/// holds one Page plus a stack of modal pages, and NavigationProxy sends pushes to the nearest
/// NavigationPage or Shell stack and modal pushes to the enclosing window. SendAppearing and
/// SendDisappearing pass down into the page a container shows. Most changes to what is on screen
/// end with DeviceHost.NotifyChanged.
/// </summary>
public enum AppTheme { Unspecified, Light, Dark }

public class AppThemeChangedEventArgs : EventArgs
{
    public AppThemeChangedEventArgs(AppTheme appTheme) => RequestedTheme = appTheme;
    public AppTheme RequestedTheme { get; }
}

public class Application : Element, IApplication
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
    public ResourceDictionary Resources { get => _resources ??= new ResourceDictionary(); set => _resources = value; }

    public AppTheme UserAppTheme
    {
        get => _userTheme;
        set { var old = RequestedTheme; _userTheme = value; ThemeMaybeChanged(old); }
    }

    /// <summary>
    /// This stub lets callers set the platform theme, which starts as Light; in MAUI,
    /// PlatformAppTheme is read-only and comes from the device.
    /// </summary>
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

    /// <summary>
    /// Without a MainPage property in this stub, this always throws, whereas MAUI's base builds a
    /// window from MainPage when one is set.
    /// </summary>
    protected virtual Window CreateWindow(IActivationState? activationState)
        => throw new NotImplementedException("Either set MainPage or override CreateWindow.");

    /// <summary>What the platform does at start: the app gets its services, then its window is created and opened.</summary>
    IWindow IApplication.CreateWindow(IActivationState? activationState)
    {
        if (Handler == null && (activationState?.Context ?? (IPlatformApplication.Current?.Services is { } s ? new MauiContext(s) : null)) is { } ctx)
            Handler = new ElementHandler(ctx);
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
    Task<Page?> PopAsync();
    Task PushModalAsync(Page page);
    Task<Page?> PopModalAsync();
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
    public Task PushAsync(Page page)
        => Stack()?.PushAsync(page) ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
    public Task<Page?> PopAsync() => Stack()?.PopAsync() ?? Task.FromResult<Page?>(null);
    public Task PushModalAsync(Page page) => Window()?.PushModalAsync(page) ?? Task.CompletedTask;
    public Task<Page?> PopModalAsync() => Window()?.PopModalAsync() ?? Task.FromResult<Page?>(null);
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

public class Page : VisualElement
{
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
    public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));

    public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty)!; set => SetValue(PaddingProperty, value); }

    /// <summary>True between the page's Appearing and Disappearing.</summary>
    public bool IsShown { get; private set; }

    public event EventHandler? Appearing;
    public event EventHandler? Disappearing;

    protected virtual void OnAppearing() { }
    protected virtual void OnDisappearing() { }
    protected virtual void OnNavigatedTo(NavigatedToEventArgs args) { }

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

    internal void SendNavigatedTo(Page? previous) => OnNavigatedTo(new NavigatedToEventArgs(previous));

    /// <summary>The page a container page (NavigationPage, Shell) currently shows.</summary>
    internal virtual Page? ShownChild => null;

    /// <summary>
    /// With no DeviceHost.Alert hook, the task completes at once (false for the two-button form),
    /// unlike MAUI, which completes only when the user dismisses the dialog.
    /// </summary>
    public Task DisplayAlert(string title, string message, string cancel)
        => DeviceHost.Alert?.Invoke(this, title, message, null, cancel) ?? Task.CompletedTask;

    public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        => DeviceHost.Alert?.Invoke(this, title, message, accept, cancel) ?? Task.FromResult(false);

    /// <summary>
    /// With no DeviceHost.ActionSheet hook, this returns cancel at once instead of waiting for the
    /// user's choice as MAUI does.
    /// </summary>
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
    readonly List<Page> _stack = new();

    public NavigationPage() { }
    public NavigationPage(Page root) => Push(root);

    public Page? CurrentPage => _stack.LastOrDefault();
    IReadOnlyList<Page> IStackNavigator.Stack => _stack;
    internal override Page? ShownChild => CurrentPage;
    internal override IEnumerable<Element> LogicalChildrenCore => CurrentPage is { } p ? new[] { p } : Array.Empty<Element>();

    void Push(Page page)
    {
        _stack.Add(page);
        Adopt(page);
    }

    /// <summary>
    /// The returned task is already complete in this stub, where MAUI's completes after the
    /// platform transition.
    /// </summary>
    public Task PushAsync(Page page)
    {
        var previous = CurrentPage;
        if (IsShown) previous?.SendDisappearing();
        Push(page);
        if (IsShown) page.SendAppearing();
        page.SendNavigatedTo(previous);
        DeviceHost.NotifyChanged();
        return Task.CompletedTask;
    }

    public Task<Page?> PopAsync()
    {
        if (_stack.Count <= 1) return Task.FromResult<Page?>(null);
        var top = _stack[^1];
        if (IsShown) top.SendDisappearing();
        _stack.RemoveAt(_stack.Count - 1);
        Release(top);
        if (IsShown) CurrentPage?.SendAppearing();
        CurrentPage?.SendNavigatedTo(top);
        DeviceHost.NotifyChanged();
        return Task.FromResult<Page?>(top);
    }
}
