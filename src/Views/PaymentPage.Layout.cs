/*
 * Builds the payment page in code: a ticket search card above one grid cell where the scanner,
 * ticket details and result card overlap, each shown by a view-model flag.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;
using Colors = Microsoft.Maui.Graphics.Colors;
using Color = Microsoft.Maui.Graphics.Color;
using LoteriasApp.Fonts;
using LoteriasApp.ViewModels;

namespace LoteriasApp.Views;

public partial class PaymentPage : ContentPage
{
    /// <summary>
    /// CameraView is assigned below, so the compiler treats it as non-null after this call.
    /// </summary>
    [MemberNotNull(nameof(CameraView))]
    void InitializeComponent()
    {
        Title = "Pago de Ticket";

        var rootGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star)),
            Padding = new Thickness(16, 12),
            RowSpacing = 12
        };

        var headerStack = new VerticalStackLayout
        {
            Spacing = 12,
            MaximumWidthRequest = 400
        };
        Grid.SetRow(headerStack, 0);

        var searchCard = new Frame
        {
            Style = Resource<Style>("CardContainerStyle"),
            Margin = new Thickness(0)
        };
        var searchStack = new VerticalStackLayout { Spacing = 12 };

        var titleGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 10
        };

        var iconFrame = new Frame
        {
            BorderColor = Colors.Transparent,
            CornerRadius = 20,
            HeightRequest = 40,
            WidthRequest = 40,
            Padding = new Thickness(0),
            HasShadow = false,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(iconFrame, 0);
        iconFrame.SetAppTheme(VisualElement.BackgroundColorProperty, Resource<object>("InfoSoft"), Resource<object>("InfoSoftDark"));

        var iconLabel = new Label
        {
            Text = FontAwesomeIcons.MoneyBillWave,
            FontFamily = "FontAwesomeSolid",
            FontSize = 16,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        iconLabel.SetAppTheme(Label.TextColorProperty, Resource<object>("InfoDark"), Resource<object>("Info"));
        iconFrame.Content = iconLabel;
        titleGrid.Children.Add(iconFrame);

        var titleStack = new VerticalStackLayout
        {
            Spacing = 2,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(titleStack, 1);
        titleStack.Children.Add(new Label
        {
            Text = "Codigo del Ticket",
            Style = Resource<Style>("H2Style"),
            FontSize = 16
        });
        titleStack.Children.Add(new Label
        {
            Text = "Ingrese o escanee el codigo del ticket ganador",
            Style = Resource<Style>("CaptionStyle")
        });
        titleGrid.Children.Add(titleStack);
        searchStack.Children.Add(titleGrid);

        var inputFrame = new Frame { Style = Resource<Style>("InputFrameStyle") };
        var ticketCodeEntry = new Entry
        {
            Placeholder = "Ingrese o escanee el codigo",
            VerticalOptions = LayoutOptions.Center
        };
        ticketCodeEntry.SetBinding(Entry.TextProperty, nameof(PaymentViewModel.TicketCodeToSearch));
        ticketCodeEntry.SetBinding(Entry.ReturnCommandProperty, nameof(PaymentViewModel.ConsultarTicketCommand));
        inputFrame.Content = ticketCodeEntry;
        searchStack.Children.Add(inputFrame);

        var actionsGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto)),
            ColumnSpacing = 8
        };

        var searchButton = new Button
        {
            Text = "Consultar Ticket",
            Style = Resource<Style>("SuccessButtonStyle"),
            FontAttributes = FontAttributes.Bold,
            HeightRequest = 48,
            ImageSource = new FontImageSource
            {
                FontFamily = "FontAwesomeSolid",
                Glyph = FontAwesomeIcons.MoneyBillWave,
                Color = Colors.White,
                Size = 14
            }
        };
        Grid.SetColumn(searchButton, 0);
        searchButton.SetBinding(Button.CommandProperty, nameof(PaymentViewModel.ConsultarTicketCommand));
        searchButton.SetBinding(VisualElement.IsEnabledProperty, new Binding(nameof(PaymentViewModel.IsLoading), converter: Resource<IValueConverter>("InverseBoolConverter")));
        actionsGrid.Children.Add(searchButton);

        var scanButton = new Button
        {
            WidthRequest = 48,
            HeightRequest = 48,
            CornerRadius = 12,
            Padding = new Thickness(0),
            ImageSource = new FontImageSource
            {
                FontFamily = "FontAwesomeSolid",
                Glyph = FontAwesomeIcons.QrCode,
                Color = Colors.White,
                Size = 16
            }
        };
        Grid.SetColumn(scanButton, 1);
        scanButton.SetBinding(Button.CommandProperty, nameof(PaymentViewModel.StartScanningCommand));
        ToolTipProperties.SetText(scanButton, "Escanear QR");
        actionsGrid.Children.Add(scanButton);
        searchStack.Children.Add(actionsGrid);

        searchCard.Content = searchStack;
        headerStack.Children.Add(searchCard);

        var loadingIndicator = new ActivityIndicator
        {
            Color = Resource<Color>("Primary"),
            HeightRequest = 30
        };
        loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(PaymentViewModel.IsLoading));
        loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(PaymentViewModel.IsLoading));
        headerStack.Children.Add(loadingIndicator);
        rootGrid.Children.Add(headerStack);

        var contentGrid = new Grid();
        Grid.SetRow(contentGrid, 1);

        var scannerGrid = new Grid();
        scannerGrid.SetBinding(VisualElement.IsVisibleProperty, nameof(PaymentViewModel.ScanningActive));

        CameraView = new CameraBarcodeReaderView();
        CameraView.SetBinding(CameraBarcodeReaderView.IsDetectingProperty, nameof(PaymentViewModel.ScanningActive));
        CameraView.BarcodesDetected += CameraView_BarcodeDetected;
        scannerGrid.Children.Add(CameraView);

        var stopScanButton = new Button
        {
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Start,
            Margin = new Thickness(10),
            WidthRequest = 44,
            HeightRequest = 44,
            CornerRadius = 22,
            Padding = new Thickness(0),
            BackgroundColor = new Color(0f, 0f, 0f, 0.8f),
            ImageSource = new FontImageSource
            {
                FontFamily = "FontAwesomeSolid",
                Glyph = FontAwesomeIcons.Times,
                Color = Colors.White
            }
        };
        stopScanButton.SetBinding(Button.CommandProperty, nameof(PaymentViewModel.StopScanningCommand));
        scannerGrid.Children.Add(stopScanButton);
        contentGrid.Children.Add(scannerGrid);

        var ticketCard = new Frame
        {
            Style = Resource<Style>("CardContainerStyle"),
            VerticalOptions = LayoutOptions.Fill
        };
        ticketCard.SetBinding(VisualElement.IsVisibleProperty, nameof(PaymentViewModel.HayTicketParaPagar));

        var ticketGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)),
            RowSpacing = 10
        };

        var ticketLabel = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = 16
        };
        Grid.SetRow(ticketLabel, 0);
        ticketLabel.SetBinding(Label.TextProperty, new Binding(nameof(PaymentViewModel.TicketConsultado), stringFormat: "Ticket {0}"));
        ticketGrid.Children.Add(ticketLabel);

        var dateLabel = new Label { FontSize = 12 };
        Grid.SetRow(dateLabel, 1);
        dateLabel.SetBinding(Label.TextProperty, nameof(PaymentViewModel.FechaDelTicket));
        dateLabel.SetAppTheme(Label.TextColorProperty, Resource<object>("LightTextSecondary"), Resource<object>("DarkTextSecondary"));
        ticketGrid.Children.Add(dateLabel);

        var winningPlaysTitle = new Label
        {
            Text = "JUGADAS GANADORAS",
            Style = Resource<Style>("OverlineStyle")
        };
        Grid.SetRow(winningPlaysTitle, 2);
        ticketGrid.Children.Add(winningPlaysTitle);

        var winningPlaysView = new CollectionView
        {
            ItemTemplate = new DataTemplate(CreateJugadaTemplate)
        };
        Grid.SetRow(winningPlaysView, 3);
        winningPlaysView.SetBinding(ItemsView.ItemsSourceProperty, nameof(PaymentViewModel.JugadasGanadoras));
        ticketGrid.Children.Add(winningPlaysView);

        var divider = new BoxView { HeightRequest = 1 };
        Grid.SetRow(divider, 4);
        divider.SetAppTheme(BoxView.ColorProperty, Resource<object>("LightDivider"), Resource<object>("DarkDivider"));
        ticketGrid.Children.Add(divider);

        var totalGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto))
        };
        Grid.SetRow(totalGrid, 5);

        var totalCaption = new Label
        {
            Text = "TOTAL A ENTREGAR",
            FontAttributes = FontAttributes.Bold,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(totalCaption, 0);
        totalGrid.Children.Add(totalCaption);

        var totalLabel = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = 22,
            TextColor = Resource<Color>("Success")
        };
        Grid.SetColumn(totalLabel, 1);
        totalLabel.SetBinding(Label.TextProperty, new Binding(nameof(PaymentViewModel.PremioTotal), converter: Resource<IValueConverter>("MoneyConverter")));
        totalGrid.Children.Add(totalLabel);
        ticketGrid.Children.Add(totalGrid);

        var payButton = new Button
        {
            Style = Resource<Style>("SuccessButtonStyle"),
            HeightRequest = 50,
            FontAttributes = FontAttributes.Bold
        };
        Grid.SetRow(payButton, 6);
        payButton.SetBinding(Button.TextProperty, new Binding(nameof(PaymentViewModel.PremioTotal), converter: Resource<IValueConverter>("MoneyConverter"), converterParameter: "Pagar {0}"));
        payButton.SetBinding(Button.CommandProperty, nameof(PaymentViewModel.PayTicketCommand));
        payButton.SetBinding(VisualElement.IsEnabledProperty, new Binding(nameof(PaymentViewModel.IsLoading), converter: Resource<IValueConverter>("InverseBoolConverter")));
        ticketGrid.Children.Add(payButton);

        ticketCard.Content = ticketGrid;
        contentGrid.Children.Add(ticketCard);

        var resultCard = new Frame
        {
            Style = Resource<Style>("CardContainerStyle"),
            Padding = new Thickness(20, 25),
            MaximumWidthRequest = 400,
            VerticalOptions = LayoutOptions.Start
        };
        resultCard.SetBinding(VisualElement.IsVisibleProperty, nameof(PaymentViewModel.HasResult));

        var resultStack = new VerticalStackLayout
        {
            Spacing = 12,
            HorizontalOptions = LayoutOptions.Center
        };

        var resultIconFrame = new Frame
        {
            CornerRadius = 40,
            HeightRequest = 80,
            WidthRequest = 80,
            Padding = new Thickness(0),
            HasShadow = false,
            BorderColor = Colors.Transparent,
            HorizontalOptions = LayoutOptions.Center
        };

        var successBackground = new Setter { Property = VisualElement.BackgroundColorProperty };
        successBackground.Value = ThemeBinding(successBackground, Resource<object>("SuccessSoft"), Resource<object>("SuccessSoftDark"));
        var successFrameTrigger = new DataTrigger(typeof(Frame))
        {
            Binding = new Binding(nameof(PaymentViewModel.ResultSuccess)),
            Value = "True"
        };
        successFrameTrigger.Setters.Add(successBackground);
        resultIconFrame.Triggers.Add(successFrameTrigger);

        var failureBackground = new Setter { Property = VisualElement.BackgroundColorProperty };
        failureBackground.Value = ThemeBinding(failureBackground, Resource<object>("DangerSoft"), Resource<object>("DangerSoftDark"));
        var failureFrameTrigger = new DataTrigger(typeof(Frame))
        {
            Binding = new Binding(nameof(PaymentViewModel.ResultSuccess)),
            Value = "False"
        };
        failureFrameTrigger.Setters.Add(failureBackground);
        resultIconFrame.Triggers.Add(failureFrameTrigger);

        var resultIcon = new Label
        {
            FontFamily = "FontAwesomeSolid",
            FontSize = 40,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };

        var successIconTrigger = new DataTrigger(typeof(Label))
        {
            Binding = new Binding(nameof(PaymentViewModel.ResultSuccess)),
            Value = "True"
        };
        successIconTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = FontAwesomeIcons.CircleCheck });
        successIconTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Resource<object>("SuccessDark") });
        resultIcon.Triggers.Add(successIconTrigger);

        var failureIconTrigger = new DataTrigger(typeof(Label))
        {
            Binding = new Binding(nameof(PaymentViewModel.ResultSuccess)),
            Value = "False"
        };
        failureIconTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = FontAwesomeIcons.CircleXmark });
        failureIconTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Resource<object>("Danger") });
        resultIcon.Triggers.Add(failureIconTrigger);

        resultIconFrame.Content = resultIcon;
        resultStack.Children.Add(resultIconFrame);

        var resultMessage = new Label
        {
            FontSize = 16,
            HorizontalTextAlignment = TextAlignment.Center
        };
        resultMessage.SetBinding(Label.TextProperty, nameof(PaymentViewModel.ResultMessage));
        resultStack.Children.Add(resultMessage);

        resultCard.Content = resultStack;
        contentGrid.Children.Add(resultCard);
        rootGrid.Children.Add(contentGrid);

        Content = rootGrid;
    }

    /// <summary>
    /// A missing key or mismatched type throws.
    /// </summary>
    static T Resource<T>(string key) => (T)Application.Current!.Resources[key];

    static BindingBase ThemeBinding(Setter setter, object light, object dark)
    {
        var serviceProvider = new XamlServiceProvider();
        // Gives the theme extension the setter's Value as its target, so it yields a binding
        // usable there.
        serviceProvider.Add(typeof(IProvideValueTarget), new ValueTargetProvider(setter, typeof(Setter).GetProperty(nameof(Setter.Value))!));
        var themeBinding = new AppThemeBindingExtension { Light = light, Dark = dark };
        return ((IMarkupExtension<BindingBase>)themeBinding).ProvideValue(serviceProvider);
    }
}
