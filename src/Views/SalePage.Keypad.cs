/*
 * Builds the lower part of the sale screen in code: a number keypad, a loading indicator, the
 * total, two save buttons and a lottery picker. Everything is bound by name to SaleViewModel
 * commands and properties, and resolves against whatever the binding context is. Every digit key
 * sends its own digit as the parameter of one shared command, and the other buttons each bind a
 * single command. The picker shows only while ShowLotteryPicker is true, and its Cerrar button
 * runs the toggle command.
 */
using LoteriasApp.ViewModels;
using Microsoft.Maui.Controls;

namespace LoteriasApp.Views
{
    public partial class SalePage : ContentPage
    {
        private View CreateKeypadAndActions()
        {
            var keypad = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)
                },
                RowSpacing = 6,
                ColumnSpacing = 6
            };

            string[] digits = { "1", "2", "3", "4", "5", "6", "7", "8", "9" };
            for (int i = 0; i < digits.Length; i++)
            {
                // Column is i % 3 and row is i / 3. So "1" lands at column 0 row 0, "5" (i = 4) at
                // column 1 row 1, and "9" (i = 8) at column 2 row 2, giving a phone-style layout.
                keypad.Add(CreateKeyButton(digits[i]), i % 3, i / 3);
            }

            var deleteButton = new Button { Text = "Borrar" };
            deleteButton.SetBinding(Button.CommandProperty, nameof(SaleViewModel.BorrarCommand));
            // Row 3 reads Borrar, 0, Agregar from left to right.
            keypad.Add(deleteButton, 0, 3);

            keypad.Add(CreateKeyButton("0"), 1, 3);

            var addButton = new Button { Text = "Agregar" };
            addButton.SetBinding(Button.CommandProperty, nameof(SaleViewModel.AddSaleItemCommand));
            keypad.Add(addButton, 2, 3);

            var clearButton = new Button { Text = "Limpiar" };
            clearButton.SetBinding(Button.CommandProperty, nameof(SaleViewModel.LimpiarJugadaCommand));
            // Row 4 has Limpiar on the left and Al azar on the right, with the middle column left
            // empty.
            keypad.Add(clearButton, 0, 4);

            var randomButton = new Button { Text = "Al azar" };
            randomButton.SetBinding(Button.CommandProperty, nameof(SaleViewModel.GenerateRandomPlayCommand));
            keypad.Add(randomButton, 2, 4);

            var loadingIndicator = new ActivityIndicator();
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(SaleViewModel.IsLoading));

            var totalLabel = new Label { FontAttributes = FontAttributes.Bold };
            // N2 gives two decimals with group separators following the current culture.
            totalLabel.SetBinding(Label.TextProperty, new Binding(nameof(SaleViewModel.TotalSale), stringFormat: "Total: {0:N2}"));

            var shareButton = new Button { Text = "Guardar y compartir" };
            shareButton.SetBinding(Button.CommandProperty, nameof(SaleViewModel.SaveAndShareCommand));

            var printButton = new Button { Text = "Guardar e imprimir" };
            printButton.SetBinding(Button.CommandProperty, nameof(SaleViewModel.SaveAndPrintCommand));
            // Beyond its command, the print button's enabled state is also bound to
            // PuedeVenderEImprimir.
            printButton.SetBinding(VisualElement.IsEnabledProperty, nameof(SaleViewModel.PuedeVenderEImprimir));

            // The items come from AvailableLotteries and each is drawn with
            // CreateLotteryItemTemplate; list selection is switched off.
            var lotteryList = new CollectionView { SelectionMode = SelectionMode.None, ItemTemplate = CreateLotteryItemTemplate() };
            lotteryList.SetBinding(ItemsView.ItemsSourceProperty, nameof(SaleViewModel.AvailableLotteries));

            var selectAllButton = new Button { Text = "Todas" };
            selectAllButton.SetBinding(Button.CommandProperty, nameof(SaleViewModel.SelectAllLotteriesCommand));

            var clearAllButton = new Button { Text = "Ninguna" };
            clearAllButton.SetBinding(Button.CommandProperty, nameof(SaleViewModel.ClearAllLotteriesCommand));

            var closePickerButton = new Button { Text = "Cerrar" };
            closePickerButton.SetBinding(Button.CommandProperty, nameof(SaleViewModel.ToggleLotteryPickerCommand));

            var lotteryPicker = new VerticalStackLayout
            {
                Spacing = 6,
                Children =
                {
                    lotteryList,
                    new HorizontalStackLayout
                    {
                        Spacing = 6,
                        Children = { selectAllButton, clearAllButton, closePickerButton }
                    }
                }
            };
            // The whole picker, list and buttons together, is hidden unless ShowLotteryPicker is
            // true.
            lotteryPicker.SetBinding(VisualElement.IsVisibleProperty, nameof(SaleViewModel.ShowLotteryPicker));

            return new VerticalStackLayout
            {
                Spacing = 8,
                Children =
                {
                    keypad,
                    loadingIndicator,
                    totalLabel,
                    new HorizontalStackLayout
                    {
                        Spacing = 6,
                        Children = { shareButton, printButton }
                    },
                    lotteryPicker
                }
            };
        }

        private static Button CreateKeyButton(string key)
        {
            // The key's text doubles as its CommandParameter, so TeclaCommand receives "7" from
            // the 7 key.
            var button = new Button { Text = key, CommandParameter = key };
            button.SetBinding(Button.CommandProperty, nameof(SaleViewModel.TeclaCommand));
            return button;
        }
    }
}
