/*
 * Supplies the row template for a winning play on the payment page. The lottery name, played
 * number, mode and amount sit on the left, and the prize sits right-aligned. The text bindings use
 * static lambdas over LotterySaleItemData, while the prize uses a path binding through
 * MoneyConverter. The page's camera barcode reader field is declared here too.
 */
using LoteriasApp.Helpers;
using LoteriasApp.Models.Api;
using ZXing.Net.Maui.Controls;

namespace LoteriasApp.Views;

public partial class PaymentPage
{
    CameraBarcodeReaderView CameraView;

    // una jugada ganadora: loteria, numero y modo a la izquierda, el premio a la derecha
    static View CreateJugadaTemplate()
    {
        var loteria = new Label { FontAttributes = FontAttributes.Bold };
        // Loteria is preferred over the local lottery's name, and an empty string is used when
        // both are missing.
        loteria.SetBinding(Label.TextProperty, static (LotterySaleItemData j) => j.Loteria ?? j.LotteryLocal?.Name ?? string.Empty);

        var jugada = new Label { FontSize = 12 };
        jugada.SetBinding(Label.TextProperty, static (LotterySaleItemData j) =>
            $"{Jugadas.FormatoNumero(j.PlayedNumbers, j.LotteryModeId)} {j.LotteryMode?.Name} · {Moneda.Fmt(j.PlayedAmount)}");

        var premio = new Label { FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center, TextColor = Resource<Color>("Success") };
        // This binds by property name, so the prize is formatted by the app's MoneyConverter
        // resource rather than Moneda.Fmt.
        premio.SetBinding(Label.TextProperty, new Binding(nameof(LotterySaleItemData.PrizeAmount), converter: Resource<IValueConverter>("MoneyConverter")));

        var fila = new Grid
        {
            Padding = new Thickness(0, 6),
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto))
        };
        fila.Add(new VerticalStackLayout { Spacing = 2, Children = { loteria, jugada } }, 0, 0);
        fila.Add(premio, 1, 0);
        return fila;
    }
}
