/*
 * Shows a history of ticket sales and lets the user reprint any ticket. The page binds to a
 * TicketsHistoryViewModel, which comes either from the app's service container or from the caller,
 * and asks it to load each time the page appears. CreateSaleItemTemplate builds each list card in
 * code and binds it to a SaleView item's status, code, date, total and prize. The card's reprint
 * button reaches back to the page's view model. Styles, colors and the money converter are looked
 * up by key through FindResource, which checks the page's resources and then the application's.
 */
using LoteriasApp.Fonts;
using LoteriasApp.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace LoteriasApp.Views;

public partial class TicketsHistoryPage : ContentPage
{
    /// <summary>
    /// The cast throws if BindingContext has been replaced by another type. If BindingContext is
    /// null, the failure only appears when a member is used.
    /// </summary>
    private TicketsHistoryViewModel ViewModel => (TicketsHistoryViewModel)BindingContext!;

    /// <summary>
    /// Resolves the view model from AppServices.Services. GetRequiredService throws if
    /// TicketsHistoryViewModel is not registered.
    /// </summary>
    public TicketsHistoryPage()
    {
        InitializeComponent();
        BindingContext = AppServices.Services.GetRequiredService<TicketsHistoryViewModel>();
    }

    /// <summary>
    /// Lets a caller inject the view model directly instead of using the service container.
    /// </summary>
    public TicketsHistoryPage(TicketsHistoryViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    /// <summary>
    /// The view model reloads on every appearance, so coming back to the page refreshes the list.
    /// Because this method is async void, a failure in LoadAsync cannot be caught by whoever shows
    /// the page.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await ViewModel.LoadAsync();
    }

    /// <summary>
    /// The factory runs once per displayed item and builds a new element tree each time. All
    /// bindings without an explicit source resolve against the item, a SaleView.
    /// </summary>
    internal DataTemplate CreateSaleItemTemplate() => new DataTemplate(() =>
    {
        var card = new Frame
        {
            Style = FindResource("ListItemCardStyle") as Style
        };

        var content = new VerticalStackLayout { Spacing = 8 };

        // The status bar and amounts columns size to their content, and the middle info column
        // takes the remaining width.
        var row = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 12
        };

        // Barra de color del estado
        var statusBar = new Frame
        {
            WidthRequest = 6,
            HeightRequest = 42,
            CornerRadius = 3,
            Padding = new Thickness(0),
            BorderColor = Colors.Transparent,
            HasShadow = false,
            VerticalOptions = LayoutOptions.Center
        };
        statusBar.SetBinding(VisualElement.BackgroundColorProperty, nameof(SaleView.StatusColor));
        row.Children.Add(statusBar);

        var info = new VerticalStackLayout
        {
            Spacing = 4,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(info, 1);

        var header = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 8
        };

        // Tail truncation keeps a long ticket code from pushing the status chip out of its column.
        var codeLabel = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = 15,
            LineBreakMode = LineBreakMode.TailTruncation,
            VerticalOptions = LayoutOptions.Center
        };
        codeLabel.SetBinding(Label.TextProperty, nameof(SaleView.TicketCode));
        header.Children.Add(codeLabel);

        var statusChip = new Frame
        {
            Style = FindResource("ChipFrameStyle") as Style,
            BackgroundColor = Colors.Transparent,
            Padding = new Thickness(10, 3)
        };
        // The chip sits in the Auto column so it keeps its natural width, and the code label gets
        // whatever space is left.
        Grid.SetColumn(statusChip, 1);
        statusChip.SetBinding(Frame.BorderColorProperty, nameof(SaleView.StatusColor));

        var statusLabel = new Label
        {
            FontSize = 11,
            FontAttributes = FontAttributes.Bold
        };
        statusLabel.SetBinding(Label.TextProperty, nameof(SaleView.StatusText));
        statusLabel.SetBinding(Label.TextColorProperty, nameof(SaleView.StatusColor));
        statusChip.Content = statusLabel;
        header.Children.Add(statusChip);

        info.Children.Add(header);

        var dateRow = new HorizontalStackLayout { Spacing = 5 };

        var clockIcon = new Label
        {
            Text = FontAwesomeIcons.Clock,
            FontFamily = "FontAwesomeSolid",
            FontSize = 10,
            VerticalOptions = LayoutOptions.Center
        };
        // Takes a light-theme and a dark-theme color. A missing resource key yields null through
        // FindResource and the as-cast.
        clockIcon.SetAppThemeColor(Label.TextColorProperty,
            FindResource("LightTextSecondary") as Color,
            FindResource("DarkTextSecondary") as Color);
        dateRow.Children.Add(clockIcon);

        var dateLabel = new Label
        {
            FontSize = 12,
            VerticalOptions = LayoutOptions.Center
        };
        dateLabel.SetBinding(Label.TextProperty, nameof(SaleView.DateFormatted));
        dateLabel.SetAppThemeColor(Label.TextColorProperty,
            FindResource("LightTextSecondary") as Color,
            FindResource("DarkTextSecondary") as Color);
        dateRow.Children.Add(dateLabel);

        info.Children.Add(dateRow);
        row.Children.Add(info);

        var amounts = new VerticalStackLayout
        {
            VerticalOptions = LayoutOptions.Center,
            Spacing = 2
        };
        Grid.SetColumn(amounts, 2);

        // If the key is missing, the converter is null and the amount bindings show the raw values
        // unconverted.
        var moneyConverter = FindResource("MoneyConverter") as IValueConverter;

        var totalLabel = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = 15,
            HorizontalTextAlignment = TextAlignment.End
        };
        totalLabel.SetBinding(Label.TextProperty, new Binding(nameof(SaleView.TotalAmount), converter: moneyConverter));
        amounts.Children.Add(totalLabel);

        var prizeLabel = new Label
        {
            FontSize = 11,
            FontAttributes = FontAttributes.Bold,
            HorizontalTextAlignment = TextAlignment.End
        };
        // The "Premio: {0}" text reaches MoneyConverter only as its converter parameter. The light
        // theme uses the darker warning color and the dark theme the lighter one.
        prizeLabel.SetBinding(Label.TextProperty, new Binding(nameof(SaleView.Prize), converter: moneyConverter, converterParameter: "Premio: {0}"));
        prizeLabel.SetAppThemeColor(Label.TextColorProperty,
            FindResource("WarningDark") as Color,
            FindResource("Warning") as Color);
        // The prize line shows only for winning sales.
        prizeLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(SaleView.IsWinner));
        amounts.Children.Add(prizeLabel);

        row.Children.Add(amounts);
        content.Children.Add(row);

        var reprintButton = new Button
        {
            Text = "Reimprimir",
            Style = FindResource("OutlinePillButtonStyle") as Style,
            HorizontalOptions = LayoutOptions.End,
            ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 8)
        };
        // The card's BindingContext is the SaleView, so the command is taken from the nearest
        // ancestor whose BindingContext is a TicketsHistoryViewModel.
        reprintButton.SetBinding(Button.CommandProperty, new Binding(
            nameof(TicketsHistoryViewModel.ReprintTicketCommand),
            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TicketsHistoryViewModel))));
        // Passes the bound SaleView itself as the command parameter, so the command knows which
        // ticket to reprint.
        reprintButton.SetBinding(Button.CommandParameterProperty, ".");

        var printIcon = new FontImageSource
        {
            FontFamily = "FontAwesomeSolid",
            Glyph = FontAwesomeIcons.Print,
            Size = 14
        };
        printIcon.SetAppThemeColor(FontImageSource.ColorProperty,
            FindResource("Primary") as Color,
            FindResource("PrimaryLight") as Color);
        reprintButton.ImageSource = printIcon;

        content.Children.Add(reprintButton);
        card.Content = content;
        return card;
    });

    /// <summary>
    /// Page resources win over application resources with the same key. When Application.Current is
    /// null, the null-conditional comparison is false and the method returns null. Callers apply
    /// as-casts, so a missing key leaves a null style or color instead of throwing.
    /// </summary>
    private object? FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current?.Resources.TryGetValue(key, out value) == true)
            return value;
        return null;
    }
}
