/*
 * Builds the settings page's scrolling card layout in code, binding controls to named
 * binding-context properties.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using LoteriasApp.Fonts;
#nullable disable

namespace LoteriasApp.Views;

public partial class SettingsPage
{
    /// <summary>
    /// StaticResource checks page resources first, then falls back to application resources.
    /// </summary>
    private void InitializeComponent()
    {
        object StaticResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        var scrollView = new ScrollView();
        var mainStack = new VerticalStackLayout();

        Title = "Configuración";
        mainStack.Padding = new Thickness(20d);
        mainStack.Spacing = 15d;

        // Appearance
        var themeCard = new Frame();
        themeCard.SetValue(VisualElement.StyleProperty, StaticResource("CardContainerStyle"));
        var themeStack = new VerticalStackLayout { Spacing = 10d };
        var themeTitleSection = new HorizontalStackLayout { Spacing = 8d };
        var themeIcon = new Label { Text = FontAwesomeIcons.PaintBrush, FontFamily = "FontAwesomeSolid", FontSize = 14d };
        themeIcon.SetAppTheme(Label.TextColorProperty, StaticResource("Primary"), StaticResource("PrimaryLight"));
        themeIcon.VerticalOptions = LayoutOptions.Center;
        themeTitleSection.Children.Add(themeIcon);
        var themeTitleLabel = new Label { Text = "Apariencia" };
        themeTitleLabel.SetValue(VisualElement.StyleProperty, StaticResource("H2Style"));
        themeTitleLabel.FontSize = 16d;
        themeTitleLabel.VerticalOptions = LayoutOptions.Center;
        themeTitleSection.Children.Add(themeTitleLabel);
        themeStack.Children.Add(themeTitleSection);

        var themeGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star)),
        };
        var themeIconLabel = new Label { Text = FontAwesomeIcons.PaintBrush, FontFamily = "FontAwesomeSolid", VerticalOptions = LayoutOptions.Center };
        Grid.SetColumn(themeIconLabel, 0);
        themeGrid.Children.Add(themeIconLabel);
        var themePicker = new Picker();
        Grid.SetColumn(themePicker, 1);
        themePicker.SetBinding(Picker.ItemsSourceProperty, "ThemeOptions");
        themePicker.SetBinding(Picker.SelectedItemProperty, "SelectedTheme");
        themePicker.Title = "Seleccione Tema";
        themeGrid.Children.Add(themePicker);
        themeStack.Children.Add(themeGrid);
        themeCard.Content = themeStack;
        mainStack.Children.Add(themeCard);

        // Company information
        var companyCard = new Frame();
        companyCard.SetValue(VisualElement.StyleProperty, StaticResource("CardContainerStyle"));
        var companyStack = new VerticalStackLayout { Spacing = 10d };
        var companyTitleSection = new HorizontalStackLayout { Spacing = 8d };
        var companyIcon = new Label { Text = FontAwesomeIcons.User, FontFamily = "FontAwesomeSolid", FontSize = 14d };
        companyIcon.SetAppTheme(Label.TextColorProperty, StaticResource("Primary"), StaticResource("PrimaryLight"));
        companyIcon.VerticalOptions = LayoutOptions.Center;
        companyTitleSection.Children.Add(companyIcon);
        var companyTitleLabel = new Label { Text = "Información de Empresa" };
        companyTitleLabel.SetValue(VisualElement.StyleProperty, StaticResource("H2Style"));
        companyTitleLabel.FontSize = 16d;
        companyTitleLabel.VerticalOptions = LayoutOptions.Center;
        companyTitleSection.Children.Add(companyTitleLabel);
        companyStack.Children.Add(companyTitleSection);

        var logoSection = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto)),
            RowSpacing = 10d,
        };
        var logoImage = new Image();
        logoImage.SetBinding(Image.SourceProperty, "LogoImageSource");
        logoImage.HeightRequest = 100d;
        logoImage.HorizontalOptions = LayoutOptions.Center;
        logoImage.SetBinding(VisualElement.IsVisibleProperty, "HasLogo");
        logoSection.Children.Add(logoImage);
        var selectLogoButton = new Button { Text = "Seleccionar Logo" };
        Grid.SetRow(selectLogoButton, 1);
        selectLogoButton.SetBinding(Button.CommandProperty, "SelectLogoCommand");
        selectLogoButton.ImageSource = new FontImageSource
        {
            FontFamily = "FontAwesomeSolid",
            Glyph = FontAwesomeIcons.Image,
            Color = Colors.White,
        };
        logoSection.Children.Add(selectLogoButton);
        companyStack.Children.Add(logoSection);

        var logoSizeGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 10d,
        };
        logoSizeGrid.SetBinding(VisualElement.IsVisibleProperty, "HasLogo");
        var logoWidthEntry = new Entry();
        Grid.SetColumn(logoWidthEntry, 0);
        logoWidthEntry.SetBinding(Entry.TextProperty, "LogoWidth");
        logoWidthEntry.Keyboard = Keyboard.Numeric;
        logoWidthEntry.Placeholder = "Ancho";
        logoSizeGrid.Children.Add(logoWidthEntry);
        var logoHeightEntry = new Entry();
        Grid.SetColumn(logoHeightEntry, 1);
        logoHeightEntry.SetBinding(Entry.TextProperty, "LogoHeight");
        logoHeightEntry.Keyboard = Keyboard.Numeric;
        logoHeightEntry.Placeholder = "Alto";
        logoSizeGrid.Children.Add(logoHeightEntry);
        companyStack.Children.Add(logoSizeGrid);

        var logoCheckboxesGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 10d,
        };
        logoCheckboxesGrid.SetBinding(VisualElement.IsVisibleProperty, "HasLogo");
        var ticketsGrid = new Grid();
        Grid.SetColumn(ticketsGrid, 0);
        ticketsGrid.ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star));
        var ticketsCheckBox = new CheckBox();
        Grid.SetColumn(ticketsCheckBox, 0);
        ticketsCheckBox.SetBinding(CheckBox.IsCheckedProperty, "ShowLogoInTickets");
        ticketsGrid.Children.Add(ticketsCheckBox);
        var ticketsLabel = new Label { Text = "En Tickets", VerticalOptions = LayoutOptions.Center };
        Grid.SetColumn(ticketsLabel, 1);
        ticketsGrid.Children.Add(ticketsLabel);
        logoCheckboxesGrid.Children.Add(ticketsGrid);
        var reportsGrid = new Grid();
        Grid.SetColumn(reportsGrid, 1);
        reportsGrid.ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star));
        var reportsCheckBox = new CheckBox();
        Grid.SetColumn(reportsCheckBox, 0);
        reportsCheckBox.SetBinding(CheckBox.IsCheckedProperty, "ShowLogoInReports");
        reportsGrid.Children.Add(reportsCheckBox);
        var reportsLabel = new Label { Text = "En Reportes", VerticalOptions = LayoutOptions.Center };
        Grid.SetColumn(reportsLabel, 1);
        reportsGrid.Children.Add(reportsLabel);
        logoCheckboxesGrid.Children.Add(reportsGrid);
        companyStack.Children.Add(logoCheckboxesGrid);

        var companyNameEntry = new Entry();
        companyNameEntry.SetBinding(Entry.TextProperty, "CompanyName");
        companyNameEntry.Placeholder = "Nombre de la Empresa";
        companyStack.Children.Add(companyNameEntry);
        var companyPhoneEntry = new Entry();
        companyPhoneEntry.SetBinding(Entry.TextProperty, "CompanyPhone");
        companyPhoneEntry.Placeholder = "Teléfono";
        companyStack.Children.Add(companyPhoneEntry);
        var companyAddressEntry = new Entry();
        companyAddressEntry.SetBinding(Entry.TextProperty, "CompanyAddress");
        companyAddressEntry.Placeholder = "Dirección";
        companyStack.Children.Add(companyAddressEntry);

        var showCompanyGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star)),
        };
        var showCompanyCheckBox = new CheckBox();
        Grid.SetColumn(showCompanyCheckBox, 0);
        showCompanyCheckBox.SetBinding(CheckBox.IsCheckedProperty, "ShowCompanyInfo");
        showCompanyGrid.Children.Add(showCompanyCheckBox);
        var showCompanyLabel = new Label { Text = "Mostrar Info de Empresa", VerticalOptions = LayoutOptions.Center };
        Grid.SetColumn(showCompanyLabel, 1);
        showCompanyGrid.Children.Add(showCompanyLabel);
        companyStack.Children.Add(showCompanyGrid);
        companyCard.Content = companyStack;
        mainStack.Children.Add(companyCard);

        // Printing
        var printingCard = new Frame();
        printingCard.SetValue(VisualElement.StyleProperty, StaticResource("CardContainerStyle"));
        var printingStack = new VerticalStackLayout { Spacing = 10d };
        var printerTitleSection = new HorizontalStackLayout { Spacing = 8d };
        var printerIcon = new Label { Text = FontAwesomeIcons.Print, FontFamily = "FontAwesomeSolid", FontSize = 14d };
        printerIcon.SetAppTheme(Label.TextColorProperty, StaticResource("Primary"), StaticResource("PrimaryLight"));
        printerIcon.VerticalOptions = LayoutOptions.Center;
        printerTitleSection.Children.Add(printerIcon);
        var printerTitleLabel = new Label { Text = "Impresión" };
        printerTitleLabel.SetValue(VisualElement.StyleProperty, StaticResource("H2Style"));
        printerTitleLabel.FontSize = 16d;
        printerTitleLabel.VerticalOptions = LayoutOptions.Center;
        printerTitleSection.Children.Add(printerTitleLabel);
        printingStack.Children.Add(printerTitleSection);

        var printerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto)),
            ColumnSpacing = 10d,
        };
        var printerPicker = new Picker();
        Grid.SetColumn(printerPicker, 0);
        printerPicker.SetBinding(Picker.ItemsSourceProperty, "AvailablePrinters");
        printerPicker.SetBinding(Picker.SelectedItemProperty, "SelectedPrinter");
        printerPicker.Title = "Seleccione impresora";
        printerGrid.Children.Add(printerPicker);
        var refreshButton = new Button();
        Grid.SetColumn(refreshButton, 1);
        refreshButton.SetValue(VisualElement.StyleProperty, StaticResource("IconButtonStyle"));
        refreshButton.Text = FontAwesomeIcons.Sync;
        refreshButton.SetBinding(Button.CommandProperty, "LoadPrinterListCommand");
        printerGrid.Children.Add(refreshButton);
        printingStack.Children.Add(printerGrid);

        var statusLabel = new Label();
        statusLabel.SetBinding(Label.TextProperty, "EstadoImpresora");
        statusLabel.FontSize = 12d;
        statusLabel.SetAppTheme(Label.TextColorProperty, StaticResource("LightTextSecondary"), StaticResource("DarkTextSecondary"));
        printingStack.Children.Add(statusLabel);

        var printerActions = new HorizontalStackLayout { Spacing = 8d };
        var scanButton = new Button { Text = "Buscar y emparejar" };
        scanButton.SetValue(VisualElement.StyleProperty, StaticResource("OutlinePillButtonStyle"));
        scanButton.SetBinding(Button.CommandProperty, "BuscarImpresorasCommand");
        scanButton.SetBinding(VisualElement.IsEnabledProperty, "BuscandoImpresoras", converter: (IValueConverter)StaticResource("InverseBoolConverter"));
        printerActions.Children.Add(scanButton);
        var testButton = new Button { Text = "Probar" };
        testButton.SetValue(VisualElement.StyleProperty, StaticResource("OutlinePillButtonStyle"));
        testButton.SetBinding(Button.CommandProperty, "ProbarImpresoraCommand");
        printerActions.Children.Add(testButton);
        var removeButton = new Button { Text = "Quitar" };
        removeButton.SetValue(VisualElement.StyleProperty, StaticResource("OutlinePillButtonStyle"));
        removeButton.SetValue(Button.TextColorProperty, StaticResource("Danger"));
        removeButton.SetValue(Button.BorderColorProperty, StaticResource("Danger"));
        removeButton.SetBinding(Button.CommandProperty, "QuitarImpresoraCommand");
        printerActions.Children.Add(removeButton);
        var processingIndicator = new ActivityIndicator();
        processingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "BuscandoImpresoras");
        processingIndicator.SetBinding(VisualElement.IsVisibleProperty, "BuscandoImpresoras");
        processingIndicator.SetValue(ActivityIndicator.ColorProperty, StaticResource("Primary"));
        processingIndicator.HeightRequest = 22d;
        processingIndicator.WidthRequest = 22d;
        printerActions.Children.Add(processingIndicator);
        printingStack.Children.Add(printerActions);

        var devicesCollection = new CollectionView();
        devicesCollection.SetBinding(ItemsView.ItemsSourceProperty, "ImpresorasEncontradas");
        devicesCollection.HeightRequest = 200d;
        devicesCollection.MaximumHeightRequest = 200d;
        devicesCollection.ItemTemplate = new DataTemplate(LoadDataTemplate);
        printingStack.Children.Add(devicesCollection);

        var brakeGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star)),
        };
        var brakeCheckBox = new CheckBox();
        Grid.SetColumn(brakeCheckBox, 0);
        brakeCheckBox.SetBinding(CheckBox.IsCheckedProperty, "BrakePage");
        brakeGrid.Children.Add(brakeCheckBox);
        var brakeLabel = new Label { Text = "Dividir Páginas Largas", VerticalOptions = LayoutOptions.Center };
        Grid.SetColumn(brakeLabel, 1);
        brakeGrid.Children.Add(brakeLabel);
        printingStack.Children.Add(brakeGrid);
        printingCard.Content = printingStack;
        mainStack.Children.Add(printingCard);

        // Document texts
        var textsCard = new Frame();
        textsCard.SetValue(VisualElement.StyleProperty, StaticResource("CardContainerStyle"));
        var textsStack = new VerticalStackLayout { Spacing = 10d };
        var textsTitleSection = new HorizontalStackLayout { Spacing = 8d };
        var textsIcon = new Label { Text = FontAwesomeIcons.ListAlt, FontFamily = "FontAwesomeSolid", FontSize = 14d };
        textsIcon.SetAppTheme(Label.TextColorProperty, StaticResource("Primary"), StaticResource("PrimaryLight"));
        textsIcon.VerticalOptions = LayoutOptions.Center;
        textsTitleSection.Children.Add(textsIcon);
        var textsTitleLabel = new Label { Text = "Textos en Documentos" };
        textsTitleLabel.SetValue(VisualElement.StyleProperty, StaticResource("H2Style"));
        textsTitleLabel.FontSize = 16d;
        textsTitleLabel.VerticalOptions = LayoutOptions.Center;
        textsTitleSection.Children.Add(textsTitleLabel);
        textsStack.Children.Add(textsTitleSection);

        var ticketHeaderLabel = new Label { Text = "Encabezado", FontAttributes = FontAttributes.Bold };
        textsStack.Children.Add(ticketHeaderLabel);
        var ticketHeaderEditor = new Editor();
        ticketHeaderEditor.SetBinding(Editor.TextProperty, "TicketHeader");
        ticketHeaderEditor.AutoSize = EditorAutoSizeOption.TextChanges;
        ticketHeaderEditor.Placeholder = "Encabezado para tickets y reportes";
        textsStack.Children.Add(ticketHeaderEditor);
        var ticketFooterLabel = new Label { Text = "Pie de Página", FontAttributes = FontAttributes.Bold };
        textsStack.Children.Add(ticketFooterLabel);
        var ticketFooterEditor = new Editor();
        ticketFooterEditor.SetBinding(Editor.TextProperty, "TicketFooter");
        ticketFooterEditor.AutoSize = EditorAutoSizeOption.TextChanges;
        ticketFooterEditor.Placeholder = "Pie de página para tickets y reportes";
        textsStack.Children.Add(ticketFooterEditor);
        textsCard.Content = textsStack;
        mainStack.Children.Add(textsCard);

        // Buttons
        var buttonGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 10d,
        };
        var saveButton = new Button { Text = "Guardar" };
        saveButton.SetValue(VisualElement.StyleProperty, StaticResource("PrimaryButtonStyle"));
        saveButton.HeightRequest = 48d;
        saveButton.SetBinding(Button.CommandProperty, "SaveSettingsCommand");
        saveButton.ImageSource = new FontImageSource
        {
            FontFamily = "FontAwesomeSolid",
            Glyph = FontAwesomeIcons.Save,
            Color = Colors.White,
        };
        buttonGrid.Children.Add(saveButton);
        var previewButton = new Button();
        Grid.SetColumn(previewButton, 1);
        previewButton.Text = "Vista Previa";
        previewButton.SetBinding(Button.CommandProperty, "PreviewCommand");
        previewButton.SetValue(VisualElement.StyleProperty, StaticResource("SecondaryButtonStyle"));
        previewButton.ImageSource = new FontImageSource
        {
            FontFamily = "FontAwesomeSolid",
            Glyph = FontAwesomeIcons.Eye,
            Color = Colors.Black,
        };
        buttonGrid.Children.Add(previewButton);
        mainStack.Children.Add(buttonGrid);

        scrollView.Content = mainStack;
        Content = scrollView;
    }
}
