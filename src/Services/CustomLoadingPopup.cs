/*
 * Shows a modal loading popup with a green spinner and a message inside a rounded card, coloured
 * once for the system's light or dark theme when it is built. The label is kept in a field so
 * UpdateMessage can change the text while the popup is open.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Colors = Microsoft.Maui.Graphics.Colors;
using Color = Microsoft.Maui.Graphics.Color;

namespace LoteriasApp.Services;

public class CustomLoadingPopup : Popup
{
    private readonly Label _messageLabel;

    public CustomLoadingPopup(string message = "Cargando...")
    {
        // 🔥 Detectar el tema del sistema
        var isDarkTheme = Application.Current?.PlatformAppTheme == AppTheme.Dark;

        CanBeDismissedByTappingOutsideOfPopup = false;
        BackgroundColor = Colors.Transparent;

        _messageLabel = new Label
        {
            Text = message,
            TextColor = isDarkTheme ? Colors.White : Colors.Black,
            HorizontalOptions = LayoutOptions.Center,
            FontSize = 16,
            Margin = new Thickness(0, 10, 0, 0)
        };

        var stackLayout = new VerticalStackLayout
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
                _messageLabel
            }
        };

        var frame = new Microsoft.Maui.Controls.Frame
        {
            // 🔥 Fondo dinámico según tema
            BackgroundColor = isDarkTheme ? Color.FromArgb("#2D2D2D") : Colors.White,
            CornerRadius = 10,
            HasShadow = true,
            Padding = 20,
            Content = stackLayout
        };

        Content = frame;
    }

    public void UpdateMessage(string message)
    {
        // The change is posted to the main thread, so this can be called from background work. The
        // method returns before the label has been updated.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _messageLabel.Text = message;
        });
    }
}
