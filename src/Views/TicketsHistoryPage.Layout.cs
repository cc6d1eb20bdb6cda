/*
 * Builds the ticket history page in code: a filter card, a summary with a spinner, an error card
 * with retry, and the ticket list. Each date picker's limit is bound to the other date.
 */
using System.Collections.Generic;
using LoteriasApp.Fonts;
using LoteriasApp.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace LoteriasApp.Views;

public partial class TicketsHistoryPage : ContentPage
{
    private void InitializeComponent()
    {
        NameScope.SetNameScope(this, NameScope.GetNameScope(this) ?? new NameScope());

        Title = "Historial de Tickets";

        var rootGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)),
            Padding = new Thickness(12, 8),
            RowSpacing = 8
        };

        // Filter card: date range and ticket search
        var filterCard = new Frame();
        Grid.SetRow(filterCard, 0);
        filterCard.SetValue(VisualElement.StyleProperty, FindStaticResource("CardContainerStyle"));
        filterCard.Margin = new Thickness(0);

        var filterStack = new VerticalStackLayout { Spacing = 10 };

        var dateRangeGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 10
        };

        var startDateStack = new VerticalStackLayout { Spacing = 4 };
        Grid.SetColumn(startDateStack, 0);

        var startDateLabel = new Label { Text = "DESDE" };
        startDateLabel.SetValue(VisualElement.StyleProperty, FindStaticResource("OverlineStyle"));
        startDateStack.Children.Add(startDateLabel);

        var startDateFrame = new Frame();
        startDateFrame.SetValue(VisualElement.StyleProperty, FindStaticResource("InputFrameStyle"));
        startDateFrame.Padding = new Thickness(10, 0);

        var startDatePicker = new DatePicker();
        startDatePicker.SetBinding(DatePicker.DateProperty, nameof(TicketsHistoryViewModel.StartDate));
        startDatePicker.SetBinding(DatePicker.MaximumDateProperty, nameof(TicketsHistoryViewModel.EndDate));
        startDateFrame.Content = startDatePicker;
        startDateStack.Children.Add(startDateFrame);
        dateRangeGrid.Children.Add(startDateStack);

        var arrowLabel = new Label
        {
            Text = FontAwesomeIcons.ArrowRight,
            FontFamily = "FontAwesomeSolid"
        };
        Grid.SetColumn(arrowLabel, 1);
        arrowLabel.SetAppThemeColor(Label.TextColorProperty, (Color)FindStaticResource("Gray500"), (Color)FindStaticResource("Gray500"));
        arrowLabel.VerticalOptions = LayoutOptions.End;
        arrowLabel.Margin = new Thickness(0, 0, 0, 15);
        dateRangeGrid.Children.Add(arrowLabel);

        var endDateStack = new VerticalStackLayout { Spacing = 4 };
        Grid.SetColumn(endDateStack, 2);

        var endDateLabel = new Label { Text = "HASTA" };
        endDateLabel.SetValue(VisualElement.StyleProperty, FindStaticResource("OverlineStyle"));
        endDateStack.Children.Add(endDateLabel);

        var endDateFrame = new Frame();
        endDateFrame.SetValue(VisualElement.StyleProperty, FindStaticResource("InputFrameStyle"));
        endDateFrame.Padding = new Thickness(10, 0);

        var endDatePicker = new DatePicker();
        endDatePicker.SetBinding(DatePicker.DateProperty, nameof(TicketsHistoryViewModel.EndDate));
        endDatePicker.SetBinding(DatePicker.MinimumDateProperty, nameof(TicketsHistoryViewModel.StartDate));
        endDateFrame.Content = endDatePicker;
        endDateStack.Children.Add(endDateFrame);
        dateRangeGrid.Children.Add(endDateStack);

        filterStack.Children.Add(dateRangeGrid);

        var searchGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
            ColumnSpacing = 8
        };

        var searchFrame = new Frame();
        Grid.SetColumn(searchFrame, 0);
        searchFrame.SetValue(VisualElement.StyleProperty, FindStaticResource("InputFrameStyle"));

        var ticketEntry = new Entry();
        ticketEntry.SetBinding(Entry.TextProperty, nameof(TicketsHistoryViewModel.TicketFilter));
        ticketEntry.Placeholder = "Buscar por codigo de ticket...";
        ticketEntry.VerticalOptions = LayoutOptions.Center;
        ticketEntry.SetBinding(Entry.ReturnCommandProperty, nameof(TicketsHistoryViewModel.SearchByTicketCommand));
        searchFrame.Content = ticketEntry;
        searchGrid.Children.Add(searchFrame);

        var searchButton = new Button
        {
            WidthRequest = 48,
            HeightRequest = 48,
            CornerRadius = 12,
            Padding = new Thickness(0)
        };
        Grid.SetColumn(searchButton, 1);
        searchButton.SetBinding(Button.CommandProperty, nameof(TicketsHistoryViewModel.SearchByTicketCommand));
        searchButton.ImageSource = new FontImageSource
        {
            FontFamily = "FontAwesomeSolid",
            Glyph = FontAwesomeIcons.Search,
            Color = Colors.White,
            Size = 16
        };
        searchGrid.Children.Add(searchButton);

        filterStack.Children.Add(searchGrid);
        filterCard.Content = filterStack;
        rootGrid.Children.Add(filterCard);

        // Summary line with loading indicator
        var summaryGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto))
        };
        Grid.SetRow(summaryGrid, 1);

        var summaryLabel = new Label();
        summaryLabel.SetBinding(Label.TextProperty, nameof(TicketsHistoryViewModel.SummaryText));
        summaryLabel.FontSize = 12;
        summaryLabel.SetAppThemeColor(Label.TextColorProperty, (Color)FindStaticResource("LightTextSecondary"), (Color)FindStaticResource("DarkTextSecondary"));
        summaryLabel.VerticalOptions = LayoutOptions.Center;
        summaryLabel.Margin = new Thickness(4, 0, 0, 0);
        summaryGrid.Children.Add(summaryLabel);

        var loadingIndicator = new ActivityIndicator();
        Grid.SetColumn(loadingIndicator, 1);
        loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(TicketsHistoryViewModel.IsLoading));
        loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(TicketsHistoryViewModel.IsLoading));
        loadingIndicator.SetValue(ActivityIndicator.ColorProperty, FindStaticResource("Primary"));
        loadingIndicator.HeightRequest = 20;
        loadingIndicator.WidthRequest = 20;
        summaryGrid.Children.Add(loadingIndicator);

        rootGrid.Children.Add(summaryGrid);

        // Error card
        var errorCard = new Frame();
        Grid.SetRow(errorCard, 2);
        errorCard.SetBinding(VisualElement.IsVisibleProperty, nameof(TicketsHistoryViewModel.HasError));
        errorCard.SetValue(VisualElement.StyleProperty, FindStaticResource("CardContainerStyle"));
        errorCard.Margin = new Thickness(0);

        var errorStack = new VerticalStackLayout { Spacing = 10 };

        var errorHeader = new HorizontalStackLayout { Spacing = 8 };

        var errorIcon = new Label
        {
            Text = FontAwesomeIcons.ExclamationTriangle,
            FontFamily = "FontAwesomeSolid",
            FontSize = 16
        };
        errorIcon.SetAppThemeColor(Label.TextColorProperty, (Color)FindStaticResource("DangerDark"), (Color)FindStaticResource("Danger"));
        errorIcon.VerticalOptions = LayoutOptions.Center;
        errorHeader.Children.Add(errorIcon);

        var errorTitle = new Label
        {
            Text = "No se pudo cargar el historial",
            FontSize = 14,
            FontAttributes = FontAttributes.Bold
        };
        errorTitle.SetAppThemeColor(Label.TextColorProperty, (Color)FindStaticResource("DangerDark"), (Color)FindStaticResource("Danger"));
        errorTitle.VerticalOptions = LayoutOptions.Center;
        errorHeader.Children.Add(errorTitle);

        errorStack.Children.Add(errorHeader);

        var errorMessageLabel = new Label();
        errorMessageLabel.SetBinding(Label.TextProperty, nameof(TicketsHistoryViewModel.ErrorMessage));
        errorMessageLabel.FontSize = 13;
        errorMessageLabel.SetAppThemeColor(Label.TextColorProperty, (Color)FindStaticResource("LightTextSecondary"), (Color)FindStaticResource("DarkTextSecondary"));
        errorStack.Children.Add(errorMessageLabel);

        var retryButton = new Button { Text = "Reintentar" };
        retryButton.SetBinding(Button.CommandProperty, nameof(TicketsHistoryViewModel.LoadTicketsCommand));
        retryButton.HeightRequest = 44;
        retryButton.FontSize = 13;
        retryButton.CornerRadius = 10;
        retryButton.HorizontalOptions = LayoutOptions.Start;
        retryButton.Padding = new Thickness(18, 0);
        errorStack.Children.Add(retryButton);

        errorCard.Content = errorStack;
        rootGrid.Children.Add(errorCard);

        // Tickets list
        var ticketsView = new CollectionView();
        Grid.SetRow(ticketsView, 3);
        ticketsView.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(TicketsHistoryViewModel.HasError), converter: (IValueConverter)FindStaticResource("InverseBoolConverter")));
        ticketsView.SetBinding(ItemsView.ItemsSourceProperty, nameof(TicketsHistoryViewModel.TicketsList));

        var emptyStack = new VerticalStackLayout
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Spacing = 10
        };

        var emptyIcon = new Label
        {
            Text = FontAwesomeIcons.Ticket,
            FontFamily = "FontAwesomeSolid",
            FontSize = 48
        };
        emptyIcon.SetAppThemeColor(Label.TextColorProperty, (Color)FindStaticResource("Gray300"), (Color)FindStaticResource("Gray700"));
        emptyIcon.HorizontalOptions = LayoutOptions.Center;
        emptyStack.Children.Add(emptyIcon);

        var emptyLabel = new Label { Text = "No hay tickets en este periodo" };
        emptyLabel.SetAppThemeColor(Label.TextColorProperty, (Color)FindStaticResource("Gray500"), (Color)FindStaticResource("Gray500"));
        emptyLabel.HorizontalOptions = LayoutOptions.Center;
        emptyStack.Children.Add(emptyLabel);

        ticketsView.EmptyView = emptyStack;

        var itemTemplate = new DataTemplate();
        itemTemplate.LoadTemplate = new SaleItemTemplate { root = this }.LoadDataTemplate;
        ticketsView.ItemTemplate = itemTemplate;

        rootGrid.Children.Add(ticketsView);

        Content = rootGrid;
    }

    /// <summary>
    /// Looks in the page's resources first, then the application's, and throws when neither has the
    /// key.
    /// </summary>
    private object FindStaticResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current?.Resources.TryGetValue(key, out value) == true)
            return value;
        throw new KeyNotFoundException($"StaticResource not found for key {key}");
    }
}
