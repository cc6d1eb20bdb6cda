/*
 * Builds the cashier close page in code. Two date pickers and a query button drive the view
 * model's load command, while an activity indicator and an error label show its loading and error
 * state. A summary block, visible only while HasData is true, holds formatted totals, the detail
 * rows and a print button.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using LoteriasApp.Services;
using LoteriasApp.ViewModels;

namespace LoteriasApp.Views;

public partial class CashierClosePage : ContentPage
{
    private static readonly string[] RainbowLogos = new[]
    {
        "NuevaYorkTarde.jpg",
        "NuevaYorkNoche.jpg",
        "RealesPrimera.jpg",
        "Americanitanoche.jpg",
        "Americanitamedio.jpg",
        "NacionalReales.jpg",
        "Texarkana.jpg",
        "Floridanoche.jpg",
        "FloridaTarde.jpg",
        "Georgianoche.jpg",
        "IndianaTarde.jpg",
        "IndianaNoche.jpg",
        "AmericanaMedioMillonariaTarde.jpg",
        "AmericanaMillonariaNoche.jpg",
        "BestLottoNoche.jpg",
        "BestLottoStrike.jpg",
        "BestLottoStrikeDay.jpg"
    };

    public CashierClosePage()
    {
        InitializeComponent();
        BindingContext = AppServices.Services.GetService(typeof(CashierCloseViewModel));
    }

    private void InitializeComponent()
    {
        var printButton = new Button { Text = "Imprimir" };
        printButton.SetBinding(Button.CommandProperty, nameof(CashierCloseViewModel.ImprimirCuadreCommand));

        var startDatePicker = new DatePicker();
        startDatePicker.SetBinding(DatePicker.DateProperty, nameof(CashierCloseViewModel.SelectedDate), BindingMode.TwoWay);

        var endDatePicker = new DatePicker();
        endDatePicker.SetBinding(DatePicker.DateProperty, nameof(CashierCloseViewModel.EndDate), BindingMode.TwoWay);

        var loadingIndicator = new ActivityIndicator();
        loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(CashierCloseViewModel.IsLoading));
        loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(CashierCloseViewModel.IsLoading));

        var errorLabel = new Label { TextColor = Colors.Red };
        errorLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CashierCloseViewModel.HasError));
        errorLabel.SetBinding(Label.TextProperty, nameof(CashierCloseViewModel.ErrorMessage));

        var loadButton = new Button { Text = "Consultar" };
        loadButton.SetBinding(Button.CommandProperty, nameof(CashierCloseViewModel.LoadDataCommand));

        var vendorLabel = new Label { FontAttributes = FontAttributes.Bold };
        vendorLabel.SetBinding(Label.TextProperty, nameof(CashierCloseViewModel.VendorName));

        var dateRangeLabel = new Label();
        dateRangeLabel.SetBinding(Label.TextProperty, nameof(CashierCloseViewModel.DateRange));

        var detailsLayout = new VerticalStackLayout { Spacing = 4 };
        detailsLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(CashierCloseViewModel.LotteryDetails));
        BindableLayout.SetItemTemplate(detailsLayout, CreateDetailRowTemplate());

        var summaryLayout = new VerticalStackLayout
        {
            Spacing = 4,
            Children =
            {
                vendorLabel,
                dateRangeLabel,
                CreateAmountRow("Ventas", nameof(CashierCloseViewModel.Ventas)),
                CreateAmountRow("Comisión", nameof(CashierCloseViewModel.Comision)),
                CreateAmountRow("Premios", nameof(CashierCloseViewModel.Premios)),
                CreateAmountRow("Resultado", nameof(CashierCloseViewModel.Resultado)),
                CreateAmountRow("Pagos de premios", nameof(CashierCloseViewModel.PagosPremios)),
                CreateAmountRow("Subtotal", nameof(CashierCloseViewModel.SubTotal)),
                CreateAmountRow("Deuda anterior", nameof(CashierCloseViewModel.DeudaAnterior)),
                CreateAmountRow("Pagos realizados", nameof(CashierCloseViewModel.PagosRealizados)),
                CreateAmountRow("Balance", nameof(CashierCloseViewModel.Balance)),
                CreateAmountRow("Total", nameof(CashierCloseViewModel.Total)),
                detailsLayout,
                printButton
            }
        };
        summaryLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(CashierCloseViewModel.HasData));

        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = 16,
                Spacing = 8,
                Children =
                {
                    startDatePicker,
                    endDatePicker,
                    loadButton,
                    loadingIndicator,
                    errorLabel,
                    summaryLayout
                }
            }
        };
    }

    private static View CreateAmountRow(string caption, string path)
    {
        var valueLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
        // Amounts use N2 formatting, so 1234.5 shows as 1,234.50 under en-US culture; the
        // auto-width column fits the value and the caption fills the rest.
        valueLabel.SetBinding(Label.TextProperty, path, stringFormat: "{0:N2}");

        var row = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        row.Add(new Label { Text = caption }, 0, 0);
        row.Add(valueLabel, 1, 0);
        return row;
    }
}
