/*
 * Builds the visual tree for one lottery result row: a bold, tail-truncated name beside three
 * circular number badges. LoadDataTemplate creates the labels, binds each to a ResultData property
 * and passes each number label to CreateNumberFrame, which styles it and wraps it in a themed
 * circle. CreateNumberFrame gets its colors from FindResource, which checks root's resources
 * before the application dictionary.
 */
using LoteriasApp.Models.Api;

namespace LoteriasApp.Views;

public partial class LoteriasPage : ContentPage
{
    private sealed partial class ResultTemplate
    {
        /// <summary>
        /// Returns a new Grid on each call, so each row gets its own controls; the typed bindings
        /// resolve against the ResultData that becomes the grid's BindingContext.
        /// </summary>
        internal object LoadDataTemplate()
        {
            // Column 0 takes the spare width for the name; columns 1 to 3 size to the fixed
            // 34-unit badges.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 8d,
                Padding = new Thickness(2d, 5d)
            };

            var lotteryNameLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 13d,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.Center
            };
            lotteryNameLabel.SetBinding(Label.TextProperty, static (ResultData data) => data.LotteryName);
            grid.Add(lotteryNameLabel, 0);

            var primeraLabel = new Label();
            primeraLabel.SetBinding(Label.TextProperty, static (ResultData data) => data.Primera);
            // The three badges differ only in resource keys: success keys for Primera, info for
            // Segunda, warning for Tercera.
            var primeraFrame = CreateNumberFrame(primeraLabel,
                "SuccessSoft", "SuccessSoftDark",
                "SuccessDark", "Primary",
                "SuccessDark", "PrimaryLight");
            grid.Add(primeraFrame, 1);

            var segundaLabel = new Label();
            segundaLabel.SetBinding(Label.TextProperty, static (ResultData data) => data.Segunda);
            var segundaFrame = CreateNumberFrame(segundaLabel,
                "InfoSoft", "InfoSoftDark",
                "InfoDark", "Info",
                "InfoDark", "Info");
            grid.Add(segundaFrame, 2);

            var terceraLabel = new Label();
            terceraLabel.SetBinding(Label.TextProperty, static (ResultData data) => data.Tercera);
            var terceraFrame = CreateNumberFrame(terceraLabel,
                "WarningSoft", "WarningSoftDark",
                "WarningDark", "Warning",
                "WarningDark", "Warning");
            grid.Add(terceraFrame, 3);

            return grid;
        }

        /// <summary>
        /// Changes the passed label in place and makes it the frame's content; CornerRadius 17 is
        /// half the 34-unit size, so the frame draws as a circle. Each key pair gives the light and
        /// dark theme value for text, background and border.
        /// </summary>
        private Frame CreateNumberFrame(Label number,
            string backgroundLight, string backgroundDark,
            string borderLight, string borderDark,
            string textLight, string textDark)
        {
            number.FontSize = 13d;
            number.FontAttributes = FontAttributes.Bold;
            number.SetAppTheme(Label.TextColorProperty, FindResource(textLight), FindResource(textDark));
            number.HorizontalOptions = LayoutOptions.Center;
            number.VerticalOptions = LayoutOptions.Center;

            var frame = new Frame
            {
                CornerRadius = 17f,
                WidthRequest = 34d,
                HeightRequest = 34d,
                Padding = new Thickness(0d),
                HasShadow = false,
                VerticalOptions = LayoutOptions.Center,
                Content = number
            };
            frame.SetAppTheme(VisualElement.BackgroundColorProperty, FindResource(backgroundLight), FindResource(backgroundDark));
            frame.SetAppTheme(Frame.BorderColorProperty, FindResource(borderLight), FindResource(borderDark));
            return frame;
        }

        private object FindResource(string key)
        {
            // A key in root's dictionary wins when root is a VisualElement; otherwise
            // Application.Current is tried, and null comes back when neither has the key.
            if (root is VisualElement page && page.Resources.TryGetValue(key, out var local))
                return local;

            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var shared)
                ? shared
                : null;
        }
    }
}
