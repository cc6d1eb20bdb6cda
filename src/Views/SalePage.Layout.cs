/*
 * Builds the sale page in code: the lottery toggle, the tappable number and amount boxes, the
 * detected mode, the item list, the keypad, the saved-ticket panel and the copy-ticket section.
 * All bindings are by property name against a SaleViewModel binding context.
 */
using LoteriasApp.Models.Views;
using LoteriasApp.ViewModels;

namespace LoteriasApp.Views;

public partial class SalePage
{
    private void InitializeComponent()
    {
        Title = "Nueva Venta";

        var lotteriesButton = new Button { Text = "Loterias" };
        lotteriesButton.SetBinding(Button.CommandProperty, nameof(SaleViewModel.ToggleLotteryPickerCommand));
        var selectedLabel = new Label { FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
        selectedLabel.SetBinding(Label.TextProperty, nameof(SaleViewModel.SelectedLotteriesText));

        var boxes = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 8
        };
        boxes.Add(CreateCampo("Numero", SaleViewModel.CampoNumero, nameof(SaleViewModel.NumberPlayed), nameof(SaleViewModel.EscribiendoNumero)), 0, 0);
        boxes.Add(CreateCampo("Monto", SaleViewModel.CampoMonto, nameof(SaleViewModel.MontoTexto), nameof(SaleViewModel.EscribiendoMonto)), 1, 0);

        var modeLabel = new Label { FontSize = 12 };
        modeLabel.SetBinding(Label.TextProperty, nameof(SaleViewModel.DetectedMode));

        var itemsView = new CollectionView { SelectionMode = SelectionMode.None, ItemTemplate = new DataTemplate(CreateSaleItemTemplate) };
        itemsView.SetBinding(ItemsView.ItemsSourceProperty, nameof(SaleViewModel.CurrentSaleItems));

        var keypadAndActions = CreateKeypadAndActions();

        var ticketLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = 16 };
        ticketLabel.SetBinding(Label.TextProperty, new Binding("LastTicketResult.Ticket", stringFormat: "Ticket guardado: {0}"));
        var ticketDate = new Label { FontSize = 12 };
        ticketDate.SetBinding(Label.TextProperty, "LastTicketResult.Date");
        var dismissButton = new Button { Text = "Nueva venta" };
        dismissButton.SetBinding(Button.CommandProperty, nameof(SaleViewModel.DismissTicketResultCommand));
        var ticketResult = new Border { Padding = 10, Content = new VerticalStackLayout { Spacing = 4, Children = { ticketLabel, ticketDate, dismissButton } } };
        ticketResult.SetBinding(VisualElement.IsVisibleProperty, nameof(SaleViewModel.HasTicketResult));

        var copyToggle = new Button { Text = "Copiar ticket" };
        copyToggle.SetBinding(Button.CommandProperty, nameof(SaleViewModel.ToggleCopiarTicketCommand));
        var copyEntry = new Entry { Placeholder = "Codigo del ticket a copiar" };
        copyEntry.SetBinding(Entry.TextProperty, nameof(SaleViewModel.TicketACopiar));
        var copyButton = new Button { Text = "Copiar" };
        copyButton.SetBinding(Button.CommandProperty, nameof(SaleViewModel.CopiarTicketCommand));
        var copyNotice = new Label { FontSize = 12 };
        copyNotice.SetBinding(Label.TextProperty, nameof(SaleViewModel.AvisoCopia));
        var copyBox = new VerticalStackLayout { Spacing = 6, Children = { copyEntry, copyButton, copyNotice } };
        copyBox.SetBinding(VisualElement.IsVisibleProperty, nameof(SaleViewModel.MostrarCopiarTicket));

        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = new Thickness(12, 8),
                Spacing = 8,
                Children =
                {
                    new HorizontalStackLayout { Spacing = 8, Children = { lotteriesButton, selectedLabel } },
                    boxes,
                    modeLabel,
                    itemsView,
                    keypadAndActions,
                    ticketResult,
                    copyToggle,
                    copyBox
                }
            }
        };
    }

    // el cajon se toca para que el teclado escriba en el
    private static View CreateCampo(string titulo, string campo, string valor, string activo)
    {
        var valorLabel = new Label { FontSize = 22, FontAttributes = FontAttributes.Bold, MinimumHeightRequest = 30 };
        valorLabel.SetBinding(Label.TextProperty, valor);

        var caja = new Border { Padding = 8, StrokeThickness = 1, Content = new VerticalStackLayout { Children = { new Label { Text = titulo, FontSize = 12 }, valorLabel } } };
        // The box's border goes from 1 to 3 while the bound flag (EscribiendoNumero or
        // EscribiendoMonto) is true, marking where the keypad writes.
        var marcado = new DataTrigger(typeof(Border)) { Binding = new Binding(activo), Value = true };
        marcado.Setters.Add(new Setter { Property = Border.StrokeThicknessProperty, Value = 3.0 });
        caja.Triggers.Add(marcado);

        // The field key travels as the parameter, so one EnfocarCampoCommand serves both boxes.
        var tap = new TapGestureRecognizer { CommandParameter = campo };
        tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(SaleViewModel.EnfocarCampoCommand));
        caja.GestureRecognizers.Add(tap);
        return caja;
    }

    private static View CreateSaleItemTemplate()
    {
        var texto = new Label { VerticalOptions = LayoutOptions.Center };
        texto.SetBinding(Label.TextProperty, static (SaleItemView i) => $"{i.LotteryAbbreviation}  {i.NumberPlayed}  {i.ModeName}  {i.Amount:N2}");

        var quitar = new Button { Text = "Quitar" };
        // A row's context is its SaleItemView, so the command is found on the nearest ancestor
        // whose binding context is a SaleViewModel. The parameter "." passes the row's own item to
        // remove.
        quitar.SetBinding(Button.CommandProperty, ComandoDeLaVenta(nameof(SaleViewModel.RemoveItemCommand)));
        quitar.SetBinding(Button.CommandParameterProperty, ".");

        var fila = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) } };
        fila.Add(texto, 0, 0);
        fila.Add(quitar, 1, 0);
        return fila;
    }

    private static Binding ComandoDeLaVenta(string comando)
        => new(comando, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SaleViewModel)));
}
