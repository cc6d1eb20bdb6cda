using System.Collections.Generic;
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
        var nameScope = (NameScope)(NameScope.GetNameScope(this) ?? new NameScope());
        NameScope.SetNameScope(this, nameScope);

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
            Text = "\uF061",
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
            Glyph = "\uF002",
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
            Text = "\uF071",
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
            Text = "\uF3FF",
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
        itemTemplate.LoadTemplate = new cm { _scope0 = nameScope, _scope1 = nameScope, _scope2 = nameScope, _scope3 = nameScope, _scope4 = nameScope, _scope5 = nameScope, _scope6 = nameScope, _scope7 = nameScope, _scope8 = nameScope, _scope9 = nameScope, _scope10 = nameScope, _scope11 = nameScope, _scope12 = nameScope, _scope13 = nameScope, _scope14 = nameScope, _scope15 = nameScope, _scope16 = nameScope, _scope17 = nameScope, _scope18 = nameScope, _scope19 = nameScope, _scope20 = nameScope, _scope21 = nameScope, _scope22 = nameScope, _scope23 = nameScope, _scope24 = nameScope, _scope25 = nameScope, _scope26 = nameScope, _scope27 = nameScope, _scope28 = nameScope, _scope29 = nameScope, _scope30 = nameScope, _scope31 = nameScope, _scope32 = nameScope, _scope33 = nameScope, _scope34 = nameScope, _scope35 = nameScope, _scope36 = nameScope, _scope37 = nameScope, _scope38 = nameScope, _scope39 = nameScope, _scope40 = nameScope, _scope41 = nameScope, _scope42 = nameScope, _scope43 = nameScope, _scope44 = nameScope, _scope45 = nameScope, _scope46 = nameScope, _scope47 = nameScope, _scope48 = nameScope, _scope49 = nameScope, _scope50 = nameScope, _scope51 = nameScope, _scope52 = nameScope, _scope53 = nameScope, _scope54 = nameScope, _scope55 = nameScope, _scope56 = nameScope, _scope57 = nameScope, _scope58 = nameScope, _scope59 = nameScope, _scope60 = nameScope, _scope61 = nameScope, _scope62 = nameScope, _scope63 = nameScope, _scope64 = nameScope, _scope65 = nameScope, _scope66 = nameScope, _scope67 = nameScope, _scope68 = nameScope, _scope69 = nameScope, _scope70 = nameScope, _scope71 = nameScope, _scope72 = nameScope, _scope73 = nameScope, _scope74 = nameScope, _scope75 = nameScope, _scope76 = nameScope, _scope77 = nameScope, _scope78 = nameScope, _scope79 = nameScope, _scope80 = nameScope, _scope81 = nameScope, _scope82 = nameScope, _scope83 = nameScope, _scope84 = nameScope, _scope85 = nameScope, _scope86 = nameScope, _scope87 = nameScope, _scope88 = nameScope, _scope89 = nameScope, _scope90 = nameScope, _scope91 = nameScope, _scope92 = nameScope, _scope93 = nameScope, _scope94 = nameScope, _scope95 = nameScope, _scope96 = nameScope, _scope97 = nameScope, _scope98 = nameScope, _scope99 = nameScope, _scope100 = nameScope, _scope101 = nameScope, _scope102 = nameScope, _scope103 = nameScope, _scope104 = nameScope, _scope105 = nameScope, _scope106 = nameScope, _scope107 = nameScope, _scope108 = nameScope, _scope109 = nameScope, _scope110 = nameScope, _scope111 = nameScope, _scope112 = nameScope, _scope113 = nameScope, _scope114 = nameScope, _scope115 = nameScope, _scope116 = nameScope, _scope117 = nameScope, _scope118 = nameScope, _scope119 = nameScope, _scope120 = nameScope, _scope121 = nameScope, _scope122 = nameScope, _scope123 = nameScope, _scope124 = nameScope, _scope125 = nameScope, _scope126 = nameScope, _scope127 = nameScope, _scope128 = nameScope, _scope129 = nameScope, _scope130 = nameScope, _scope131 = nameScope, _scope132 = nameScope, _scope133 = nameScope, _scope134 = nameScope, _scope135 = nameScope, _scope136 = nameScope, _scope137 = nameScope, _scope138 = nameScope, _scope139 = nameScope, _scope140 = nameScope, _scope141 = nameScope, _scope142 = nameScope, _scope143 = nameScope, _scope144 = nameScope, _scope145 = nameScope, _scope146 = nameScope, _scope147 = nameScope, _scope148 = nameScope, _scope149 = nameScope, _scope150 = nameScope, _scope151 = nameScope, _scope152 = nameScope, _scope153 = nameScope, _scope154 = nameScope, _scope155 = nameScope, _scope156 = nameScope, _scope157 = nameScope, _scope158 = nameScope, _scope159 = nameScope, _scope160 = nameScope, _scope161 = nameScope, _scope162 = nameScope, _scope163 = nameScope, _scope164 = nameScope, _scope165 = nameScope, _scope166 = nameScope, _scope167 = nameScope, _scope168 = nameScope, _scope169 = nameScope, _scope170 = nameScope, _scope171 = nameScope, _scope172 = nameScope, _scope173 = nameScope, _scope174 = nameScope, _scope175 = nameScope, _scope176 = nameScope, _scope177 = nameScope, _scope178 = nameScope, _scope179 = nameScope, _scope180 = nameScope, _scope181 = nameScope, _scope182 = nameScope, _scope183 = nameScope, _scope184 = nameScope, _scope185 = nameScope, _scope186 = nameScope, _scope187 = nameScope, _scope188 = nameScope, _scope189 = nameScope, _scope190 = nameScope, _scope191 = nameScope, _scope192 = nameScope, parentValues = new object[] { itemTemplate, ticketsView, rootGrid, this }, root = this }.LoadDataTemplate;
        ticketsView.ItemTemplate = itemTemplate;

        rootGrid.Children.Add(ticketsView);

        Content = rootGrid;
    }

    private object FindStaticResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current?.Resources.TryGetValue(key, out value) == true)
            return value;
        throw new KeyNotFoundException($"StaticResource not found for key {key}");
    }
}
