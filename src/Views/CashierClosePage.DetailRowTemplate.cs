/*
 * Builds the template for one row of the per-lottery detail list as a five-column grid. Its labels
 * are bound to a detail item's lottery name, sales, commission, prizes and balance. The page
 * attaches it to its details layout, which creates one row per item.
 */
using LoteriasApp.ViewModels;

namespace LoteriasApp.Views;

public partial class CashierClosePage : ContentPage
{
    // Fila del detalle del cuadre: lotería, ventas, comisión, premios y balance
    private static DataTemplate CreateDetailRowTemplate() => new(() =>
    {
        // The first column is 2* and the other four are 1*, so the name gets 2/6 of the width; at
        // 360 units that is 120 for the name and 60 per amount.
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(2, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            }
        };

        var lottery = new Label();
        lottery.SetBinding(Label.TextProperty, static (CuadreDetailView d) => d.LotteryName);
        grid.Add(lottery, 0, 0);

        var ventas = new Label();
        ventas.SetBinding(Label.TextProperty, static (CuadreDetailView d) => d.Ventas);
        grid.Add(ventas, 1, 0);

        var comision = new Label();
        comision.SetBinding(Label.TextProperty, static (CuadreDetailView d) => d.Comision);
        grid.Add(comision, 2, 0);

        var premios = new Label();
        premios.SetBinding(Label.TextProperty, static (CuadreDetailView d) => d.Premios);
        grid.Add(premios, 3, 0);

        var balance = new Label();
        balance.SetBinding(Label.TextProperty, static (CuadreDetailView d) => d.Balance);
        grid.Add(balance, 4, 0);

        return grid;
    });
}
