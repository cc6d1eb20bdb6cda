/*
 * Shows a fixed-text loading popup: a spinner and a message in a rounded card that sits on a
 * semi-transparent black grid filling the popup's content. Colours follow the platform theme as it
 * is read during construction. No reference to the label is kept, so the message cannot be changed
 * afterwards.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Colors = Microsoft.Maui.Graphics.Colors;
using Color = Microsoft.Maui.Graphics.Color;

namespace LoteriasApp.Services;

public class CustomLoadingPopupText : Popup
{
    public CustomLoadingPopupText(string message = "Cargando...")
    {
        // 🔥 Fondo semitransparente con tema de sistema
        var overlayColor = Application.Current.PlatformAppTheme == AppTheme.Dark
            ? Colors.Black.WithAlpha(0.7f)  // Más oscuro en dark mode
            : Colors.Black.WithAlpha(0.5f);

        // Tapping outside does not close the popup, so the caller has to close it when the work
        // ends. The popup itself is transparent and the grid supplies the dimming.
        CanBeDismissedByTappingOutsideOfPopup = false;
        BackgroundColor = Colors.Transparent;

        var content = new Grid
        {
            BackgroundColor = overlayColor,
            Children =
            {
                new Frame
                {
                    // 🔥 Fondo dinámico según tema
                    BackgroundColor = Application.Current.PlatformAppTheme == AppTheme.Dark
                        ? Color.FromArgb("#2D2D2D")
                        : Colors.White,
                    CornerRadius = 10,
                    HasShadow = true,
                    Padding = 20,
                    Content = new VerticalStackLayout
                    {
                        Children =
                        {
                            new ActivityIndicator
                            {
                                IsRunning = true,
                                HeightRequest = 50,
                                WidthRequest = 50,
                                Color = Color.FromArgb("#4CAF50"),
                                HorizontalOptions = LayoutOptions.Center
                            },
                            new Label
                            {
                                Text = message,
                                HorizontalOptions = LayoutOptions.Center,
                                Margin = new Thickness(0, 10, 0, 0),
                                // 🔥 Texto dinámico según tema
                                TextColor = Application.Current.PlatformAppTheme == AppTheme.Dark
                                    ? Colors.White
                                    : Colors.Black
                            }
                        }
                    }
                }
            }
        };

        Content = content;
    }
}
