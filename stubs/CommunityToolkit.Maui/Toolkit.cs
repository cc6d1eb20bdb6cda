// Stand-in for the CommunityToolkit.Maui package: toasts and popups shown on the host's screen, InvertedBoolConverter.
using System.Globalization;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// Registers nothing here, while the real package sets up its handlers and services.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }

    public class PopupOptions
    {
        public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;
        public Color? PageOverlayColor { get; set; }
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }
}

namespace CommunityToolkit.Maui.Alerts
{
    /// <summary>A short message: the host's screen shows it.</summary>
    public sealed class Toast
    {
        public string Text { get; private init; } = "";

        /// <summary>
        /// Duration and text size are ignored.
        /// </summary>
        public static Toast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14)
            => new Toast { Text = message };

        public Task Show(CancellationToken token = default)
        {
            DeviceHost.Toast?.Invoke(Text);
            DeviceHost.NotifyChanged();
            return Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui.Views
{
    /// <summary>A view shown over the page until CloseAsync (listed in DeviceHost.Popups while shown).</summary>
    public class Popup : ContentView
    {
        public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty = BindableProperty.Create(
            nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

        public bool CanBeDismissedByTappingOutsideOfPopup
        {
            get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty)!;
            set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value);
        }

        public Task CloseAsync(CancellationToken token = default)
        {
            if (DeviceHost.Popups.Remove(this))
            {
                Parent = null;
                DeviceHost.NotifyChanged();
            }
            return Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui.Extensions
{
    public static class PopupExtensions
    {
        /// <summary>Shows the popup over the page: it takes the page's binding context and services.</summary>
        public static void ShowPopup(this Page page, Popup popup, PopupOptions? options = null)
        {
            if (options != null) popup.CanBeDismissedByTappingOutsideOfPopup = options.CanBeDismissedByTappingOutsideOfPopup;
            popup.Parent = page;
            DeviceHost.Popups.Add(popup);
            DeviceHost.NotifyChanged();
        }
    }
}

namespace CommunityToolkit.Maui.Converters
{
    public class InvertedBoolConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is bool b ? !b : value;
        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value is bool b ? !b : value;
    }
}
