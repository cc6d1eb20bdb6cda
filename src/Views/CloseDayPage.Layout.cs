/*
 * Builds the close-of-day page in code: a date-range card whose pickers and buttons bind to the
 * view model, then an error card and a scrollable summary that share the second row. Each of those
 * two is shown by its own visibility binding.
 */
using LoteriasApp.Fonts;
using LoteriasApp.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace LoteriasApp.Views;

public partial class CloseDayPage : ContentPage
{
    /// <summary>
    /// Checks the page's resources before the application's and returns null when neither has the
    /// key, so the callers' "as" casts give null instead of throwing.
    /// </summary>
    object? Resource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
            return appValue;
        return null;
    }

    void ThemeColor(BindableObject target, BindableProperty property, string lightKey, string darkKey)
    {
        target.SetAppThemeColor(property, Resource(lightKey) as Color, Resource(darkKey) as Color);
    }

    Label OverlineLabel(string text)
    {
        return new Label { Text = text, Style = Resource("OverlineStyle") as Style };
    }

    Label MoneyLabel(string path, int row)
    {
        var label = new Label { FontAttributes = FontAttributes.Bold };
        Grid.SetRow(label, row);
        Grid.SetColumn(label, 1);
        // Money values go through the MoneyConverter resource, if there is one.
        label.SetBinding(Label.TextProperty, new Binding(path, converter: Resource("MoneyConverter") as IValueConverter));
        return label;
    }

    Label CaptionCell(string text, int row)
    {
        var label = new Label { Text = text };
        Grid.SetRow(label, row);
        Grid.SetColumn(label, 0);
        return label;
    }

    /// <summary>
    /// The error card and the scroll view sit in the same grid row, so their HasError and HasData
    /// bindings decide which one is seen.
    /// </summary>
    private void InitializeComponent()
    {
        Title = "Cierre del Dia";

        var root = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) },
            Padding = new Thickness(12, 8),
            RowSpacing = 8,
        };

        // ── Date range card ──
        var rangeCard = new Frame { Style = Resource("CardContainerStyle") as Style, Margin = new Thickness(0) };
        Grid.SetRow(rangeCard, 0);

        var rangeStack = new VerticalStackLayout { Spacing = 10 };

        var datesGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
            },
            ColumnSpacing = 10,
        };

        var startStack = new VerticalStackLayout { Spacing = 4 };
        Grid.SetColumn(startStack, 0);
        startStack.Children.Add(OverlineLabel("INICIO"));
        var startFrame = new Frame { Style = Resource("InputFrameStyle") as Style, Padding = new Thickness(10, 0) };
        var startPicker = new DatePicker();
        startPicker.SetBinding(DatePicker.DateProperty, nameof(CloseDayViewModel.RangeStartDate));
        startFrame.Content = startPicker;
        startStack.Children.Add(startFrame);
        datesGrid.Children.Add(startStack);

        var arrow = new Label
        {
            Text = FontAwesomeIcons.ArrowRight,
            FontFamily = "FontAwesomeSolid",
            VerticalOptions = LayoutOptions.End,
            Margin = new Thickness(0, 0, 0, 15),
        };
        Grid.SetColumn(arrow, 1);
        ThemeColor(arrow, Label.TextColorProperty, "Gray500", "Gray500");
        datesGrid.Children.Add(arrow);

        var endStack = new VerticalStackLayout { Spacing = 4 };
        Grid.SetColumn(endStack, 2);
        endStack.Children.Add(OverlineLabel("FIN"));
        var endFrame = new Frame { Style = Resource("InputFrameStyle") as Style, Padding = new Thickness(10, 0) };
        var endPicker = new DatePicker();
        endPicker.SetBinding(DatePicker.DateProperty, nameof(CloseDayViewModel.RangeEndDate));
        endFrame.Content = endPicker;
        endStack.Children.Add(endFrame);
        datesGrid.Children.Add(endStack);

        rangeStack.Children.Add(datesGrid);

        var queryButton = new Button
        {
            Text = "Consultar",
            Style = Resource("PrimaryButtonStyle") as Style,
            HeightRequest = 48,
            ImageSource = new FontImageSource
            {
                FontFamily = "FontAwesomeSolid",
                Glyph = FontAwesomeIcons.Search,
                Color = Colors.White,
                Size = 14,
            },
        };
        queryButton.SetBinding(Button.CommandProperty, nameof(CloseDayViewModel.LoadSummaryCommand));
        rangeStack.Children.Add(queryButton);

        var loading = new ActivityIndicator { Color = Resource("Primary") as Color, HeightRequest = 20 };
        loading.SetBinding(ActivityIndicator.IsRunningProperty, nameof(CloseDayViewModel.IsLoading));
        loading.SetBinding(VisualElement.IsVisibleProperty, nameof(CloseDayViewModel.IsLoading));
        rangeStack.Children.Add(loading);

        rangeCard.Content = rangeStack;
        root.Children.Add(rangeCard);

        // ── Error card ──
        var errorCard = new Frame
        {
            Style = Resource("CardContainerStyle") as Style,
            Margin = new Thickness(0),
            VerticalOptions = LayoutOptions.Start,
        };
        Grid.SetRow(errorCard, 1);
        errorCard.SetBinding(VisualElement.IsVisibleProperty, nameof(CloseDayViewModel.HasError));

        var errorStack = new VerticalStackLayout { Spacing = 10 };

        var errorHeader = new HorizontalStackLayout { Spacing = 8 };
        var errorIcon = new Label
        {
            Text = FontAwesomeIcons.ExclamationTriangle,
            FontFamily = "FontAwesomeSolid",
            FontSize = 16,
            VerticalOptions = LayoutOptions.Center,
        };
        ThemeColor(errorIcon, Label.TextColorProperty, "DangerDark", "Danger");
        errorHeader.Children.Add(errorIcon);
        var errorTitle = new Label
        {
            Text = "No se pudo cargar el cuadre",
            FontSize = 14,
            FontAttributes = FontAttributes.Bold,
            VerticalOptions = LayoutOptions.Center,
        };
        ThemeColor(errorTitle, Label.TextColorProperty, "DangerDark", "Danger");
        errorHeader.Children.Add(errorTitle);
        errorStack.Children.Add(errorHeader);

        var errorMessage = new Label { FontSize = 13 };
        errorMessage.SetBinding(Label.TextProperty, nameof(CloseDayViewModel.ErrorMessage));
        ThemeColor(errorMessage, Label.TextColorProperty, "LightTextSecondary", "DarkTextSecondary");
        errorStack.Children.Add(errorMessage);

        var retryButton = new Button
        {
            Text = "Reintentar",
            HeightRequest = 44,
            FontSize = 13,
            CornerRadius = 10,
            HorizontalOptions = LayoutOptions.Start,
            Padding = new Thickness(18, 0),
        };
        retryButton.SetBinding(Button.CommandProperty, nameof(CloseDayViewModel.LoadSummaryCommand));
        errorStack.Children.Add(retryButton);

        errorCard.Content = errorStack;
        root.Children.Add(errorCard);

        // ── Data ──
        var scroll = new ScrollView();
        Grid.SetRow(scroll, 1);
        scroll.SetBinding(VisualElement.IsVisibleProperty, nameof(CloseDayViewModel.HasData));

        var dataStack = new VerticalStackLayout { Spacing = 10 };

        // Vendor card
        var vendorCard = new Frame { Style = Resource("CardContainerStyle") as Style, Margin = new Thickness(0) };
        var vendorGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 12,
        };

        var iconFrame = new Frame
        {
            BorderColor = Colors.Transparent,
            CornerRadius = 20f,
            HeightRequest = 40,
            WidthRequest = 40,
            Padding = new Thickness(0),
            HasShadow = false,
            VerticalOptions = LayoutOptions.Center,
        };
        Grid.SetColumn(iconFrame, 0);
        ThemeColor(iconFrame, VisualElement.BackgroundColorProperty, "PrimarySoft", "PrimarySoftDark");
        var lockIcon = new Label
        {
            Text = FontAwesomeIcons.Lock,
            FontFamily = "FontAwesomeSolid",
            FontSize = 16,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
        };
        ThemeColor(lockIcon, Label.TextColorProperty, "PrimaryDark", "PrimaryLight");
        iconFrame.Content = lockIcon;
        vendorGrid.Children.Add(iconFrame);

        var vendorStack = new VerticalStackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center };
        Grid.SetColumn(vendorStack, 1);
        var vendorName = new Label { Style = Resource("H2Style") as Style };
        vendorName.SetBinding(Label.TextProperty, nameof(CloseDayViewModel.VendorName));
        vendorStack.Children.Add(vendorName);
        var dateRange = new Label { Style = Resource("CaptionStyle") as Style, FontSize = 13 };
        dateRange.SetBinding(Label.TextProperty, nameof(CloseDayViewModel.DateRange));
        vendorStack.Children.Add(dateRange);
        vendorGrid.Children.Add(vendorStack);

        vendorCard.Content = vendorGrid;
        dataStack.Children.Add(vendorCard);

        // Summary card
        var summaryCard = new Frame { Style = Resource("CardContainerStyle") as Style, Margin = new Thickness(0) };
        var summaryStack = new VerticalStackLayout { Spacing = 10 };
        summaryStack.Children.Add(new Label { Text = "Resumen", Style = Resource("H2Style") as Style, FontSize = 16 });

        var summaryGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
            },
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
            RowSpacing = 10,
        };

        summaryGrid.Children.Add(CaptionCell("Ventas", 0));
        var ventas = MoneyLabel(nameof(CloseDayViewModel.Ventas), 0);
        ThemeColor(ventas, Label.TextColorProperty, "SuccessDark", "PrimaryLight");
        summaryGrid.Children.Add(ventas);

        summaryGrid.Children.Add(CaptionCell("Comision", 1));
        var comision = MoneyLabel(nameof(CloseDayViewModel.Comision), 1);
        ThemeColor(comision, Label.TextColorProperty, "InfoDark", "Info");
        summaryGrid.Children.Add(comision);

        summaryGrid.Children.Add(CaptionCell("Premios", 2));
        var premios = MoneyLabel(nameof(CloseDayViewModel.Premios), 2);
        ThemeColor(premios, Label.TextColorProperty, "WarningDark", "Warning");
        summaryGrid.Children.Add(premios);

        summaryGrid.Children.Add(CaptionCell("Resultado", 3));
        summaryGrid.Children.Add(MoneyLabel(nameof(CloseDayViewModel.Resultado), 3));

        summaryStack.Children.Add(summaryGrid);

        var totalFrame = new Frame
        {
            CornerRadius = 10f,
            Padding = new Thickness(14, 10),
            HasShadow = false,
        };
        ThemeColor(totalFrame, VisualElement.BackgroundColorProperty, "PrimarySoft", "PrimarySoftDark");
        ThemeColor(totalFrame, Frame.BorderColorProperty, "Primary", "PrimaryDark");

        var totalGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
        };
        totalGrid.Children.Add(new Label
        {
            Text = "TOTAL",
            FontSize = 16,
            FontAttributes = FontAttributes.Bold,
            VerticalOptions = LayoutOptions.Center,
        });
        var total = new Label { FontAttributes = FontAttributes.Bold, FontSize = 20 };
        Grid.SetColumn(total, 1);
        total.SetBinding(Label.TextProperty, new Binding(nameof(CloseDayViewModel.Total), converter: Resource("MoneyConverter") as IValueConverter));
        ThemeColor(total, Label.TextColorProperty, "PrimaryDark", "PrimaryLight");
        totalGrid.Children.Add(total);

        totalFrame.Content = totalGrid;
        summaryStack.Children.Add(totalFrame);

        summaryCard.Content = summaryStack;
        dataStack.Children.Add(summaryCard);

        // Detail card
        var detailCard = new Frame { Style = Resource("CardContainerStyle") as Style, Margin = new Thickness(0) };
        var detailStack = new VerticalStackLayout { Spacing = 8 };
        detailStack.Children.Add(new Label { Text = "Detalle por Loteria", Style = Resource("H2Style") as Style, FontSize = 16 });

        var headerGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
            },
            ColumnSpacing = 8,
            Padding = new Thickness(0, 2),
        };
        string[] headers = { "LOTERIA", "VENT", "COM", "PREM", "BAL" };
        for (int column = 0; column < headers.Length; column++)
        {
            var header = OverlineLabel(headers[column]);
            Grid.SetColumn(header, column);
            headerGrid.Children.Add(header);
        }
        detailStack.Children.Add(headerGrid);

        var divider = new BoxView { HeightRequest = 1, Margin = new Thickness(0) };
        ThemeColor(divider, BoxView.ColorProperty, "LightDivider", "DarkDivider");
        detailStack.Children.Add(divider);

        var details = new CollectionView { ItemTemplate = new DataTemplate(CreateDetailItem) };
        details.SetBinding(ItemsView.ItemsSourceProperty, nameof(CloseDayViewModel.Details));
        detailStack.Children.Add(details);

        detailCard.Content = detailStack;
        dataStack.Children.Add(detailCard);

        scroll.Content = dataStack;
        root.Children.Add(scroll);

        Content = root;
    }
}
