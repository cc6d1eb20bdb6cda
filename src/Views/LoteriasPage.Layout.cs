/*
 * Builds the lottery page in code: a search row, a results card, an error card and a lottery list,
 * all bound by property name to the view model.
 */
using LoteriasApp.Fonts;
using LoteriasApp.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace LoteriasApp.Views
{
    public partial class LoteriasPage : ContentPage
    {
        /// <summary>
        /// The error card and the lottery list both bind to HasError, one through
        /// InverseBoolConverter, so only one of them shows at a time.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Loterias";

            var rootGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Star)
                },
                Padding = new Thickness(12, 8),
                RowSpacing = 8
            };

            // Search row
            var searchRow = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 10
            };
            Grid.SetRow(searchRow, 0);

            var searchFrame = new Frame
            {
                Style = LookupStaticResource("InputFrameStyle") as Style,
                Padding = new Thickness(8, 0)
            };
            Grid.SetColumn(searchFrame, 0);

            var searchBar = new SearchBar { Placeholder = "Buscar loteria..." };
            searchBar.SetBinding(SearchBar.TextProperty, new Binding(nameof(LoteriasViewModel.SearchText)));
            searchFrame.Content = searchBar;
            searchRow.Children.Add(searchFrame);

            var loader = new ActivityIndicator
            {
                Color = LookupStaticResource("Primary") as Color,
                HeightRequest = 20,
                WidthRequest = 20
            };
            Grid.SetColumn(loader, 1);
            loader.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(LoteriasViewModel.IsLoading)));
            loader.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(LoteriasViewModel.IsLoading)));
            searchRow.Children.Add(loader);

            rootGrid.Children.Add(searchRow);

            // Results card
            var resultCard = new Frame
            {
                Style = LookupStaticResource("CardContainerStyle") as Style,
                Margin = new Thickness(0)
            };
            Grid.SetRow(resultCard, 1);

            var resultSection = new VerticalStackLayout { Spacing = 10 };

            var resultHeader = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 10
            };

            var trophyIcon = new Label
            {
                Text = FontAwesomeIcons.Trophy,
                FontFamily = "FontAwesomeSolid",
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(trophyIcon, 0);
            trophyIcon.SetAppThemeColor(Label.TextColorProperty,
                LookupStaticResource("WarningDark") as Color,
                LookupStaticResource("Warning") as Color);
            resultHeader.Children.Add(trophyIcon);

            var resultTitle = new Label
            {
                Text = "Resultados del Dia",
                Style = LookupStaticResource("H2Style") as Style,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(resultTitle, 1);
            resultHeader.Children.Add(resultTitle);

            var resultDatePicker = new DatePicker();
            Grid.SetColumn(resultDatePicker, 2);
            resultDatePicker.SetBinding(DatePicker.DateProperty, new Binding(nameof(LoteriasViewModel.ResultsDate)));
            resultHeader.Children.Add(resultDatePicker);

            var toggleResultsButton = new Button
            {
                HeightRequest = 44,
                WidthRequest = 44,
                Padding = new Thickness(0),
                CornerRadius = 22,
                ImageSource = new FontImageSource
                {
                    FontFamily = "FontAwesomeSolid",
                    Glyph = FontAwesomeIcons.ChevronDown,
                    Color = Colors.White,
                    Size = 14
                }
            };
            Grid.SetColumn(toggleResultsButton, 3);
            toggleResultsButton.SetBinding(Button.CommandProperty, new Binding(nameof(LoteriasViewModel.ToggleResultsCommand)));
            resultHeader.Children.Add(toggleResultsButton);

            resultSection.Children.Add(resultHeader);

            var resultsErrorLabel = new Label { FontSize = 13 };
            resultsErrorLabel.SetBinding(Label.TextProperty, new Binding(nameof(LoteriasViewModel.ResultsError)));
            resultsErrorLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(nameof(LoteriasViewModel.ResultsError),
                    converter: LookupStaticResource("IsNotNullOrEmptyConverter") as IValueConverter));
            resultsErrorLabel.SetAppThemeColor(Label.TextColorProperty,
                LookupStaticResource("DangerDark") as Color,
                LookupStaticResource("Danger") as Color);
            resultSection.Children.Add(resultsErrorLabel);

            var resultsCollection = new CollectionView();
            resultsCollection.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(LoteriasViewModel.Results)));
            resultsCollection.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(LoteriasViewModel.ShowResults)));

            var resultsEmptyLabel = new Label
            {
                Text = "Sin resultados para esta fecha",
                FontSize = 13,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10)
            };
            resultsEmptyLabel.SetAppThemeColor(Label.TextColorProperty,
                LookupStaticResource("Gray500") as Color,
                LookupStaticResource("Gray500") as Color);
            resultsCollection.EmptyView = resultsEmptyLabel;
            resultsCollection.ItemTemplate = new DataTemplate(LoadResultTemplate);
            resultSection.Children.Add(resultsCollection);
            resultSection.Children.Add(CreateTodayPanel());

            resultCard.Content = resultSection;
            rootGrid.Children.Add(resultCard);

            // Error card
            var errorCard = new Frame
            {
                Style = LookupStaticResource("CardContainerStyle") as Style,
                Margin = new Thickness(0)
            };
            Grid.SetRow(errorCard, 2);
            errorCard.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(LoteriasViewModel.HasError)));

            var errorSection = new VerticalStackLayout { Spacing = 10 };
            var errorHeader = new HorizontalStackLayout { Spacing = 8 };

            var warningIcon = new Label
            {
                Text = FontAwesomeIcons.ExclamationTriangle,
                FontFamily = "FontAwesomeSolid",
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };
            warningIcon.SetAppThemeColor(Label.TextColorProperty,
                LookupStaticResource("DangerDark") as Color,
                LookupStaticResource("Danger") as Color);
            errorHeader.Children.Add(warningIcon);

            var errorTitle = new Label
            {
                Text = "No se pudieron cargar las loterias",
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center
            };
            errorTitle.SetAppThemeColor(Label.TextColorProperty,
                LookupStaticResource("DangerDark") as Color,
                LookupStaticResource("Danger") as Color);
            errorHeader.Children.Add(errorTitle);

            errorSection.Children.Add(errorHeader);

            var errorMessageLabel = new Label { FontSize = 13 };
            errorMessageLabel.SetBinding(Label.TextProperty, new Binding(nameof(LoteriasViewModel.ErrorMessage)));
            errorMessageLabel.SetAppThemeColor(Label.TextColorProperty,
                LookupStaticResource("LightTextSecondary") as Color,
                LookupStaticResource("DarkTextSecondary") as Color);
            errorSection.Children.Add(errorMessageLabel);

            var retryButton = new Button
            {
                Text = "Reintentar",
                HeightRequest = 44,
                FontSize = 13,
                CornerRadius = 10,
                HorizontalOptions = LayoutOptions.Start,
                Padding = new Thickness(18, 0)
            };
            retryButton.SetBinding(Button.CommandProperty, new Binding(nameof(LoteriasViewModel.LoadDataCommand)));
            errorSection.Children.Add(retryButton);

            errorCard.Content = errorSection;
            rootGrid.Children.Add(errorCard);

            // Lottery list
            var lotteriesCollection = new CollectionView();
            Grid.SetRow(lotteriesCollection, 3);
            lotteriesCollection.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(nameof(LoteriasViewModel.HasError),
                    converter: LookupStaticResource("InverseBoolConverter") as IValueConverter));
            lotteriesCollection.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(LoteriasViewModel.FilteredLotteries)));

            var emptySection = new VerticalStackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 10
            };

            var emptyIcon = new Label
            {
                Text = FontAwesomeIcons.Ticket,
                FontFamily = "FontAwesomeSolid",
                FontSize = 48,
                HorizontalOptions = LayoutOptions.Center
            };
            emptyIcon.SetAppThemeColor(Label.TextColorProperty,
                LookupStaticResource("Gray300") as Color,
                LookupStaticResource("Gray700") as Color);
            emptySection.Children.Add(emptyIcon);

            var emptyMessage = new Label
            {
                Text = "No hay loterias disponibles",
                HorizontalOptions = LayoutOptions.Center
            };
            emptyMessage.SetAppThemeColor(Label.TextColorProperty,
                LookupStaticResource("Gray500") as Color,
                LookupStaticResource("Gray500") as Color);
            emptySection.Children.Add(emptyMessage);

            lotteriesCollection.EmptyView = emptySection;
            lotteriesCollection.ItemTemplate = new DataTemplate(LoadLotteryTemplate);
            rootGrid.Children.Add(lotteriesCollection);

            Content = rootGrid;
        }

        private static object LookupStaticResource(string key)
        {
            object value = null;
            // A missing application, resource dictionary or key gives null, which the callers'
            // "as" casts pass on as a null style, color or converter.
            if (Application.Current?.Resources?.TryGetValue(key, out value) == true)
                return value;
            return null;
        }
    }
}
