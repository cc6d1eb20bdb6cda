using LoteriasApp.Models.Api;

namespace LoteriasApp.Views;

public partial class LoteriasPage : ContentPage
{
    private sealed partial class bw
    {
        internal object LoadDataTemplate()
        {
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

            var lbl_lotName = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 13d,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.Center
            };
            lbl_lotName.SetBinding(Label.TextProperty, static (ResultData data) => data.LotteryName);
            grid.Add(lbl_lotName, 0);

            var lbl_primary = new Label();
            lbl_primary.SetBinding(Label.TextProperty, static (ResultData data) => data.Primera);
            var border_primary = CreateNumberFrame(lbl_primary,
                "SuccessSoft", "SuccessSoftDark",
                "SuccessDark", "Primary",
                "SuccessDark", "PrimaryLight");
            grid.Add(border_primary, 1);

            var lbl_secondary = new Label();
            lbl_secondary.SetBinding(Label.TextProperty, static (ResultData data) => data.Segunda);
            var border_secondary = CreateNumberFrame(lbl_secondary,
                "InfoSoft", "InfoSoftDark",
                "InfoDark", "Info",
                "InfoDark", "Info");
            grid.Add(border_secondary, 2);

            var lbl_tertiary = new Label();
            lbl_tertiary.SetBinding(Label.TextProperty, static (ResultData data) => data.Tercera);
            var border_tertiary = CreateNumberFrame(lbl_tertiary,
                "WarningSoft", "WarningSoftDark",
                "WarningDark", "Warning",
                "WarningDark", "Warning");
            grid.Add(border_tertiary, 3);

            return grid;
        }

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
            if (root is VisualElement page && page.Resources.TryGetValue(key, out var local))
                return local;

            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var shared)
                ? shared
                : null;
        }
    }
}
