// Part of the .NET MAUI stand-in: Shell (flyout items, sections, contents made through the app's services), routes and GoToAsync.
using System.Collections;
using System.Collections.ObjectModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Imitates Shell navigation: a Shell holds items, each item holds sections, and each section holds
/// contents whose pages are built on first use through the app's services. GoToAsync takes a route.
/// A leading "//" selects a flyout item, section or content by its Route through SwitchTo. Each
/// later segment is either ".." for a pop or a name registered in Routing whose page is pushed onto
/// the current section's stack.
/// </summary>
public static class Routing
{
    static readonly Dictionary<string, Type> Routes = new();
    /// <summary>
    /// Registering the same route again silently replaces the type here; MAUI throws an
    /// ArgumentException for a duplicated route.
    /// </summary>
    public static void RegisterRoute(string route, Type type) => Routes[route] = type;
    internal static Type? Resolve(string route) => Routes.TryGetValue(route, out var t) ? t : null;
}

public class ShellNavigationState
{
    public ShellNavigationState(string location) => Location = new Uri(location, UriKind.RelativeOrAbsolute);
    public ShellNavigationState(Uri location) => Location = location;
    public Uri Location { get; }
    public static implicit operator ShellNavigationState(string location) => new(location);
    public static implicit operator ShellNavigationState(Uri location) => new(location);
}

public abstract class BaseShellItem : NavigableElement
{
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(BaseShellItem), null);
    public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(BaseShellItem), null);
    public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(BaseShellItem), true);
    public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public ImageSource? Icon { get => (ImageSource?)GetValue(IconProperty); set => SetValue(IconProperty, value); }
    public bool IsVisible { get => (bool)GetValue(IsVisibleProperty)!; set => SetValue(IsVisibleProperty, value); }
    public string Route { get; set; } = "";
    public ImageSource? FlyoutIcon { get => Icon; set => Icon = value; }
    internal override IEnumerable<BindableObject> ExtraChildren => Icon is { } i ? new[] { i } : Array.Empty<BindableObject>();
}

/// <summary>Items of a Shell part: adopts what is added; the non-generic Add also takes the part below it (as MAUI's implicit conversions do).</summary>
public sealed class ShellPartCollection<T> : ObservableCollection<T>, IList where T : Element
{
    readonly Element _owner;
    readonly Func<object, T> _wrap;
    internal ShellPartCollection(Element owner, Func<object, T> wrap) { _owner = owner; _wrap = wrap; }
    protected override void InsertItem(int index, T item) { base.InsertItem(index, item); _owner.Adopt(item); }
    protected override void RemoveItem(int index) { var old = this[index]; base.RemoveItem(index); _owner.Release(old); }
    int IList.Add(object? value) { Add(value as T ?? _wrap(value!)); return Count - 1; }
}

[ContentProperty(nameof(Content))]
public class ShellContent : BaseShellItem
{
    public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(ShellContent), null);
    public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(object), typeof(ShellContent), null);
    Page? _page;

    public DataTemplate? ContentTemplate { get => (DataTemplate?)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }
    public object? Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

    /// <summary>The page this content shows, made once (a ContentTemplate type is made through the app's services).</summary>
    public Page Page => _page ??= Make();
    internal Page? MadePage => _page;

    Page Make()
    {
        var page = Content as Page
            ?? (ContentTemplate?.Type is { } t ? (Page)Shell.Create(this, t) : ContentTemplate?.CreateContent() as Page)
            ?? new ContentPage();
        if (page.Title == null && Title != null) page.Title = Title;
        Adopt(page);
        return page;
    }

    internal override IEnumerable<Element> LogicalChildrenCore => _page is { } p ? new[] { p } : Array.Empty<Element>();
}

[ContentProperty(nameof(Items))]
public class ShellSection : BaseShellItem, IStackNavigator
{
    readonly List<Page> _pushed = new();

    public ShellSection() => Items = new ShellPartCollection<ShellContent>(this, o => (ShellContent)o);
    public IList<ShellContent> Items { get; }
    public ShellContent? CurrentItem { get => _current ?? Items.FirstOrDefault(); set => _current = value; }
    ShellContent? _current;

    /// <summary>The section's root page and the pages pushed over it.</summary>
    public IReadOnlyList<Page> Stack => CurrentItem is { } c ? _pushed.Prepend(c.Page).ToList() : _pushed;
    internal Page? Top => _pushed.LastOrDefault() ?? CurrentItem?.Page;
    internal Page? MadeTop => _pushed.LastOrDefault() ?? CurrentItem?.MadePage;
    internal override IEnumerable<Element> LogicalChildrenCore => Items.Cast<Element>().Concat(_pushed);

    Shell? Owner => Parent?.Parent as Shell;

    /// <summary>
    /// The task is already complete when this returns, unlike MAUI, which waits for the page
    /// transition.
    /// </summary>
    public Task PushAsync(Page page)
    {
        var previous = Top;
        var shown = Owner?.IsShown == true && Owner.CurrentItem?.CurrentItem == this;
        if (shown) previous?.SendDisappearing();
        _pushed.Add(page);
        Adopt(page);
        if (shown) page.SendAppearing();
        page.SendNavigatedTo(previous);
        DeviceHost.NotifyChanged();
        return Task.CompletedTask;
    }

    public Task<Page?> PopAsync()
    {
        if (_pushed.Count == 0) return Task.FromResult<Page?>(null);
        var top = _pushed[^1];
        var shown = Owner?.IsShown == true && Owner.CurrentItem?.CurrentItem == this;
        if (shown) top.SendDisappearing();
        _pushed.RemoveAt(_pushed.Count - 1);
        Release(top);
        if (shown) Top?.SendAppearing();
        Top?.SendNavigatedTo(top);
        DeviceHost.NotifyChanged();
        return Task.FromResult<Page?>(top);
    }

    internal void PopToRoot()
    {
        foreach (var p in _pushed) Release(p);
        _pushed.Clear();
    }

    public static implicit operator ShellSection(ShellContent content) => new() { Items = { content } };
}

[ContentProperty(nameof(Items))]
public class ShellItem : BaseShellItem
{
    public ShellItem() => Items = new ShellPartCollection<ShellSection>(this, o => (ShellContent)o);
    public IList<ShellSection> Items { get; }
    public ShellSection? CurrentItem { get => _current ?? Items.FirstOrDefault(); set => _current = value; }
    ShellSection? _current;
    internal override IEnumerable<Element> LogicalChildrenCore => Items;

    public static implicit operator ShellItem(ShellContent content) => new() { Items = { content } };
    public static implicit operator ShellItem(ShellSection section) => new() { Items = { section } };
}

public class FlyoutItem : ShellItem { }

[ContentProperty(nameof(Items))]
public class Shell : Page, IStackNavigator
{
    public static readonly BindableProperty NavBarIsVisibleProperty = BindableProperty.CreateAttached("NavBarIsVisible", typeof(bool), typeof(Shell), true);
    public static readonly BindableProperty FlyoutIsPresentedProperty = BindableProperty.Create(nameof(FlyoutIsPresented), typeof(bool), typeof(Shell), false, BindingMode.TwoWay,
        propertyChanged: (_, _, _) => DeviceHost.NotifyChanged());
    public static readonly BindableProperty FlyoutHeaderProperty = BindableProperty.Create(nameof(FlyoutHeader), typeof(object), typeof(Shell), null,
        propertyChanged: (b, o, n) => ((Shell)b).Adopt(n as Element));
    public static readonly BindableProperty FlyoutFooterProperty = BindableProperty.Create(nameof(FlyoutFooter), typeof(object), typeof(Shell), null,
        propertyChanged: (b, o, n) => ((Shell)b).Adopt(n as Element));
    public static readonly BindableProperty FlyoutIconProperty = BindableProperty.Create(nameof(FlyoutIcon), typeof(ImageSource), typeof(Shell), null);
    public static readonly BindableProperty FlyoutBackgroundColorProperty = BindableProperty.Create(nameof(FlyoutBackgroundColor), typeof(Color), typeof(Shell), null);

    ShellItem? _current;

    public Shell() => Items = new ShellPartCollection<ShellItem>(this, o => o is ShellSection s ? s : (ShellContent)o);

    public static Shell? Current => Application.Current?.Windows.Select(w => w.Page).OfType<Shell>().FirstOrDefault();

    public static void SetNavBarIsVisible(BindableObject obj, bool value) => obj.SetValue(NavBarIsVisibleProperty, value);

    public IList<ShellItem> Items { get; }
    public bool FlyoutIsPresented { get => (bool)GetValue(FlyoutIsPresentedProperty)!; set => SetValue(FlyoutIsPresentedProperty, value); }
    public object? FlyoutHeader { get => GetValue(FlyoutHeaderProperty); set => SetValue(FlyoutHeaderProperty, value); }
    public object? FlyoutFooter { get => GetValue(FlyoutFooterProperty); set => SetValue(FlyoutFooterProperty, value); }
    public ImageSource? FlyoutIcon { get => (ImageSource?)GetValue(FlyoutIconProperty); set => SetValue(FlyoutIconProperty, value); }
    public Color? FlyoutBackgroundColor { get => (Color?)GetValue(FlyoutBackgroundColorProperty); set => SetValue(FlyoutBackgroundColorProperty, value); }

    /// <summary>The flyout item shown; setting it switches to that item (and closes the flyout).</summary>
    public ShellItem? CurrentItem
    {
        get => _current ?? Items.FirstOrDefault(i => i.IsVisible);
        set => SwitchTo(value, null, null);
    }

    /// <summary>The page on screen: the top of the current item's section.</summary>
    public Page? CurrentPage => CurrentItem?.CurrentItem?.Top;

    internal override Page? ShownChild => CurrentPage;
    internal override IEnumerable<Element> LogicalChildrenCore => CurrentItem?.CurrentItem?.MadeTop is { } p ? new[] { p } : Array.Empty<Element>();
    internal override IEnumerable<BindableObject> Extras =>
        base.Extras.Concat(Items).Concat(new[] { FlyoutHeader, FlyoutFooter, FlyoutIcon }.OfType<BindableObject>());

    IReadOnlyList<Page> IStackNavigator.Stack => CurrentItem?.CurrentItem?.Stack ?? Array.Empty<Page>();
    Task IStackNavigator.PushAsync(Page page) => CurrentItem?.CurrentItem?.PushAsync(page) ?? Task.CompletedTask;
    Task<Page?> IStackNavigator.PopAsync() => CurrentItem?.CurrentItem?.PopAsync() ?? Task.FromResult<Page?>(null);

    void SwitchTo(ShellItem? item, ShellSection? section, ShellContent? content)
    {
        var previous = IsShown ? CurrentPage : null;
        previous?.SendDisappearing();
        _current = item;
        if (item != null && section != null) item.CurrentItem = section;
        if (section != null && content != null) section.CurrentItem = content;
        item?.CurrentItem?.PopToRoot();
        FlyoutIsPresented = false;
        var now = CurrentPage;
        if (Handler?.MauiContext is { } ctx) now?.SetHandlerTree(ctx);
        if (IsShown) now?.SendAppearing();
        if (now != previous) now?.SendNavigatedTo(previous);
        DeviceHost.NotifyChanged();
    }

    public async Task GoToAsync(ShellNavigationState state)
    {
        // The query part is dropped here, so no query parameters reach the target page, whereas
        // MAUI applies them to it.
        var path = state.Location.OriginalString.Split('?')[0];
        IEnumerable<string> segments;
        if (path.StartsWith("//"))
        {
            var parts = path[2..].Split('/', StringSplitOptions.RemoveEmptyEntries);
            var (item, section, content) = Find(parts.FirstOrDefault() ?? "")
                ?? throw new ArgumentException($"unable to figure out route for: {path}", nameof(state));
            SwitchTo(item, section, content);
            segments = parts.Skip(1);
        }
        else segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        foreach (var segment in segments)
        {
            if (segment == "..") { await ((IStackNavigator)this).PopAsync(); continue; }
            var type = Routing.Resolve(segment) ?? throw new ArgumentException($"unable to figure out route for: {segment}", nameof(state));
            await ((IStackNavigator)this).PushAsync((Page)Create(this, type));
        }
    }

    (ShellItem, ShellSection?, ShellContent?)? Find(string route)
    {
        foreach (var item in Items)
        {
            if (item.Route == route) return (item, null, null);
            foreach (var section in item.Items)
            {
                if (section.Route == route) return (item, section, null);
                foreach (var content in section.Items)
                    if (content.Route == route) return (item, section, content);
            }
        }
        return null;
    }

    /// <summary>Makes a page through the app's services (constructor parameters are resolved), as Shell does.</summary>
    internal static object Create(Element near, Type type)
    {
        IServiceProvider? services = null;
        for (var e = near; e != null && services == null; e = e.Parent) services = e.Handler?.MauiContext?.Services;
        services ??= Application.Current?.Handler?.MauiContext?.Services ?? IPlatformApplication.Current?.Services;
        if (services == null) return Activator.CreateInstance(type)!;
        return services.GetService(type) ?? ActivatorUtilities.CreateInstance(services, type);
    }
}
