/*
 * Builds the dashboard page in code and binds each element by property name to the view model
 * assigned as BindingContext. A root grid places an offline banner above a pull-to-refresh scroll
 * area. That area holds header labels, a loading indicator, an error panel with retry, a
 * two-by-two grid of currency summary cards and four navigation buttons. Pull-to-refresh and the
 * retry button both run LoadDataCommand. IsLoading drives both the indicator and the refresh
 * spinner.
 */
using CommunityToolkit.Maui.Converters;

namespace LoteriasApp.Views;

/// <summary>
/// Main page with dashboard and navigation menu
/// </summary>
public partial class MainPage : ContentPage
{
    public MainPage(ViewModels.MainViewModel viewModel)
    {
        InitializeComponent();
        // Runs after InitializeComponent, so the Content it assigns replaces any content the XAML
        // part set.
        BuildLayout();
        // The bindings in BuildLayout hold only property paths; they resolve against this view
        // model once it is assigned here.
        BindingContext = viewModel;
    }

    private void BuildLayout()
    {
        var offlineBanner = new Label
        {
            Text = "Sin conexión",
            HorizontalTextAlignment = TextAlignment.Center,
            BackgroundColor = Colors.OrangeRed,
            TextColor = Colors.White,
            Padding = new Thickness(8)
        };
        // The banner sits in an auto-height row, so it takes no space while IsOffline is false.
        offlineBanner.SetBinding(VisualElement.IsVisibleProperty, nameof(ViewModels.MainViewModel.IsOffline));

        var vendorLabel = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold };
        vendorLabel.SetBinding(Label.TextProperty, nameof(ViewModels.MainViewModel.VendorName));

        var userLabel = new Label();
        userLabel.SetBinding(Label.TextProperty, nameof(ViewModels.MainViewModel.UserName));

        var dateLabel = new Label();
        dateLabel.SetBinding(Label.TextProperty, nameof(ViewModels.MainViewModel.CurrentDate));

        var loadingIndicator = new ActivityIndicator();
        loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(ViewModels.MainViewModel.IsLoading));
        // Binding visibility to the same flag as IsRunning keeps the idle indicator from reserving
        // space in the stack.
        loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(ViewModels.MainViewModel.IsLoading));

        var errorLabel = new Label { TextColor = Colors.Red };
        errorLabel.SetBinding(Label.TextProperty, nameof(ViewModels.MainViewModel.ErrorMessage));

        var retryButton = new Button { Text = "Reintentar" };
        retryButton.SetBinding(Button.CommandProperty, nameof(ViewModels.MainViewModel.LoadDataCommand));

        var errorPanel = new VerticalStackLayout
        {
            Spacing = 8,
            Children = { errorLabel, retryButton }
        };
        // Shown only while HasError is true; the summary grid binds the same flag inverted, so
        // exactly one of the two is visible.
        errorPanel.SetBinding(VisualElement.IsVisibleProperty, nameof(ViewModels.MainViewModel.HasError));

        var summaryGrid = new Grid
        {
            ColumnSpacing = 8,
            RowSpacing = 8,
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) }
        };
        summaryGrid.SetBinding(VisualElement.IsVisibleProperty, nameof(ViewModels.MainViewModel.HasError), converter: new InvertedBoolConverter());
        // Add takes column then row, so Ventas and Comisión fill the top row and Premios and
        // Balance the bottom one.
        summaryGrid.Add(CreateSummaryCard("Ventas", nameof(ViewModels.MainViewModel.TotalSales)), 0, 0);
        summaryGrid.Add(CreateSummaryCard("Comisión", nameof(ViewModels.MainViewModel.TotalCommission)), 1, 0);
        summaryGrid.Add(CreateSummaryCard("Premios", nameof(ViewModels.MainViewModel.TotalPrizes)), 0, 1);
        summaryGrid.Add(CreateSummaryCard("Balance", nameof(ViewModels.MainViewModel.Balance)), 1, 1);

        var saleButton = new Button { Text = "Vender" };
        saleButton.SetBinding(Button.CommandProperty, nameof(ViewModels.MainViewModel.NavigateToSaleCommand));

        var payButton = new Button { Text = "Pagar premio" };
        payButton.SetBinding(Button.CommandProperty, nameof(ViewModels.MainViewModel.NavigateToPayCommand));

        var closeDayButton = new Button { Text = "Cierre del día" };
        closeDayButton.SetBinding(Button.CommandProperty, nameof(ViewModels.MainViewModel.NavigateToCloseDayCommand));

        var historyButton = new Button { Text = "Historial" };
        historyButton.SetBinding(Button.CommandProperty, nameof(ViewModels.MainViewModel.NavigateToHistoryCommand));

        var body = new VerticalStackLayout
        {
            Padding = new Thickness(16),
            Spacing = 12,
            Children =
            {
                vendorLabel,
                userLabel,
                dateLabel,
                loadingIndicator,
                errorPanel,
                summaryGrid,
                saleButton,
                payButton,
                closeDayButton,
                historyButton
            }
        };

        var refreshView = new RefreshView
        {
            Content = new ScrollView { Content = body }
        };
        // Pulling down runs the same load command as the retry button.
        refreshView.SetBinding(RefreshView.CommandProperty, nameof(ViewModels.MainViewModel.LoadDataCommand));
        // The refresh spinner follows IsLoading, so it stops once the view model clears that flag
        // after loading.
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(ViewModels.MainViewModel.IsLoading));

        var root = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) }
        };
        root.Add(offlineBanner, 0, 0);
        root.Add(refreshView, 0, 1);

        Content = root;
    }

    /// <summary>
    /// Returns a bordered card with a fixed title and a value label bound to the given view model
    /// path.
    /// </summary>
    private static View CreateSummaryCard(string title, string path)
    {
        var valueLabel = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold };
        // The "{0:C}" format renders the bound number as currency in the current culture, with its
        // symbol and separators.
        valueLabel.SetBinding(Label.TextProperty, path, stringFormat: "{0:C}");

        return new Border
        {
            Padding = new Thickness(12),
            Content = new VerticalStackLayout
            {
                Children = { new Label { Text = title }, valueLabel }
            }
        };
    }
}
