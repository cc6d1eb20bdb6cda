/*
 * Builds the "today" section of the lotteries page. It holds the date, a horizontal strip of
 * closed lotteries, an Actualizar button, a results block with today's draws and history, and an
 * empty-results label. The controls are fields so that other parts of the page can fill them and
 * show or hide them, and several start hidden. When a LoteriasViewModel becomes the binding
 * context, its ResultsUpdated event is connected to RenderClosedGames. The section also supplies
 * loaders for the result and lottery item templates.
 */
using LoteriasApp.ViewModels;

namespace LoteriasApp.Views;

// Lo del dia de hoy (fecha, loterias cerradas, sorteos e historial) y las plantillas de las listas.
public partial class LoteriasPage
{
    private readonly Label DateLabel = new() { FontSize = 13, FontAttributes = FontAttributes.Bold };
    private readonly Label ClosedGamesLabel = new() { Text = "Cerradas hoy", FontSize = 13, FontAttributes = FontAttributes.Bold, IsVisible = false };
    private readonly HorizontalStackLayout ClosedGamesList = new();
    private readonly ScrollView ClosedGamesScroll = new() { Orientation = ScrollOrientation.Horizontal, IsVisible = false };
    private readonly VerticalStackLayout ResultsStack = new() { Spacing = 8, IsVisible = false };
    private readonly VerticalStackLayout ActiveTickersSection = new() { Spacing = 4 };
    private readonly VerticalStackLayout ActiveTickersStack = new();
    private readonly Label TotalResultsLabel = new() { FontSize = 12 };
    private readonly VerticalStackLayout HistoryCardsStack = new();
    private readonly Label EmptyResultsLabel = new() { Text = "Todavía no hay resultados de hoy", FontSize = 13, IsVisible = false };
    private DataTemplate? _lotteryTemplate;

    /// <summary>
    /// The stacks are fields, so the children added here stay attached to them for the page's
    /// lifetime.
    /// </summary>
    private View CreateTodayPanel()
    {
        ClosedGamesScroll.Content = ClosedGamesList;
        ActiveTickersSection.Children.Add(new Label { Text = "Sorteos de hoy", FontSize = 13, FontAttributes = FontAttributes.Bold });
        ActiveTickersSection.Children.Add(ActiveTickersStack);
        ResultsStack.Children.Add(ActiveTickersSection);
        ResultsStack.Children.Add(new Label { Text = "Historial de hoy", FontSize = 13, FontAttributes = FontAttributes.Bold });
        ResultsStack.Children.Add(TotalResultsLabel);
        ResultsStack.Children.Add(HistoryCardsStack);
        var refresh = new Button { Text = "Actualizar", HeightRequest = 40, HorizontalOptions = LayoutOptions.Start };
        refresh.Clicked += OnPrepRefreshClicked;
        return new VerticalStackLayout
        {
            Spacing = 8,
            Children = { DateLabel, ClosedGamesLabel, ClosedGamesScroll, refresh, ResultsStack, EmptyResultsLabel }
        };
    }

    /// <summary>
    /// Each change of binding context to a LoteriasViewModel adds the handler; nothing here removes
    /// it.
    /// </summary>
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        if (BindingContext is LoteriasViewModel vm)
            vm.ResultsUpdated += RenderClosedGames;
    }

    private object LoadResultTemplate() => new ResultTemplate { root = this }.LoadDataTemplate();

    /// <summary>
    /// The lottery template is built on first use and then reused; CreateContent makes a new item
    /// view on every call.
    /// </summary>
    private object LoadLotteryTemplate() => (_lotteryTemplate ??= CreateLotteryItemTemplate()).CreateContent();

    private sealed partial class ResultTemplate
    {
        internal object? root;
    }
}
