/*
 * Builds the row template for a list of selectable lotteries, and declares a bindable QrCode
 * property on the page. Each row is a two-column grid: a thin stripe in the lottery's
 * DisplayColor, then a tappable bordered cell showing the abbreviation and close hour. Triggers on
 * IsSelected fill the cell with DisplayColor and turn both labels white while the item is
 * selected. A tap sends the row's own item to the view model's toggle command.
 */
using LoteriasApp.Services;
using LoteriasApp.Models.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace LoteriasApp.Views
{
    public partial class SalePage : ContentPage
    {
        private class LoteriesJsons
        {
            public string AppLoteries { get; set; }

            public string ReqLoteries { get; set; }
        }

        /// <summary>
        /// Default is null. Registering it as a bindable property lets QrCode take part in bindings
        /// and change notification.
        /// </summary>
        public static readonly BindableProperty QrCodeProperty =
            BindableProperty.Create(nameof(QrCode), typeof(string), typeof(SalePage), default(string));

        public string QrCode
        {
            get => (string)GetValue(QrCodeProperty);
            set => SetValue(QrCodeProperty, value);
        }

        private static DataTemplate CreateLotteryItemTemplate()
        {
            // The factory runs once per realized item, so every row gets its own views, triggers
            // and gesture recognizer.
            return new DataTemplate(() =>
            {
                var indicator = new BoxView { WidthRequest = 6 };
                indicator.SetBinding(BoxView.ColorProperty, new Binding(nameof(SelectableLottery.DisplayColor)));

                var border = new Border { Padding = 8 };
                // When IsSelected goes back to false, the trigger's setters are undone and the
                // border returns to its untriggered background.
                var selectedTrigger = new DataTrigger(typeof(Border))
                {
                    Binding = new Binding(nameof(SelectableLottery.IsSelected)),
                    Value = true
                };
                // The setter's value is a binding, so the selected background follows the item's
                // DisplayColor rather than a fixed color.
                selectedTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = new Binding(nameof(SelectableLottery.DisplayColor))
                });
                border.Triggers.Add(selectedTrigger);

                var tap = new TapGestureRecognizer();
                // The command binding is built by ComandoDeLaVenta from the ToggleLotteryCommand
                // name.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, ComandoDeLaVenta(nameof(ViewModels.SaleViewModel.ToggleLotteryCommand)));
                // The "." path binds the parameter to the row's SelectableLottery itself, so the
                // command knows which item was tapped.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                border.GestureRecognizers.Add(tap);

                var abbreviationLabel = new Label { FontAttributes = FontAttributes.Bold };
                abbreviationLabel.SetBinding(Label.TextProperty, new Binding(nameof(SelectableLottery.Abbreviation)));
                var abbreviationTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding(nameof(SelectableLottery.IsSelected)),
                    Value = true
                };
                abbreviationTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Colors.White });
                abbreviationLabel.Triggers.Add(abbreviationTrigger);

                var closeHourLabel = new Label { FontSize = 12 };
                closeHourLabel.SetBinding(Label.TextProperty, new Binding(nameof(SelectableLottery.CloseHour)));
                var closeHourTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding(nameof(SelectableLottery.IsSelected)),
                    Value = true
                };
                closeHourTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Colors.White });
                closeHourLabel.Triggers.Add(closeHourTrigger);

                border.Content = new VerticalStackLayout
                {
                    Children = { abbreviationLabel, closeHourLabel }
                };

                // The Auto column sizes to the 6-unit stripe, and the Star column gives the
                // bordered cell all remaining width.
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(GridLength.Star)
                    }
                };
                grid.Add(indicator, 0, 0);
                grid.Add(border, 1, 0);
                return grid;
            });
        }
    }
}
