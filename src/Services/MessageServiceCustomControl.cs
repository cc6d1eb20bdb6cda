/*
 * Shows user feedback (toasts, confirmations, action sheets, alerts and a blocking loading
 * indicator) on the page returned by App.GetCurrentPage(), and does nothing when that page is
 * null. The toast is a themed Popup that closes itself after a delay. Dialogs use the page's own
 * DisplayAlert and DisplayActionSheet. The loading indicator lives in two fields: ShowLoadingAsync
 * closes any existing one through HideLoadingAsync before opening a new one, and HideLoadingAsync
 * stops the animation, closes the popup and clears both fields. Every shown method catches
 * exceptions, so callers get false, null or a completed task instead of an error.
 */
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Views;
using LoteriasApp.Controls;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Threading.Tasks;

namespace LoteriasApp.Services
{
    public class MessageServiceCustomControl : IMessageService
    {
        /// <summary>
        /// Kept only so HideLoadingAsync can stop its animation before the popup closes; it is set
        /// and cleared together with _popup.
        /// </summary>
        private LoadingView? _loadingView;
        /// <summary>
        /// Non-null means a loading popup is treated as open, and ShowLoadingAsync uses it to
        /// decide whether to close one first.
        /// </summary>
        private Popup? _popup;

        public async Task ShowToastAsync(string message, ToastDuration duration = ToastDuration.Short)
        {
            try
            {
                var currentPage = App.GetCurrentPage();
                if (currentPage == null) return;

                // If Application.Current is null the comparison is false, so the light colours are
                // used.
                bool isDarkMode =
                    Application.Current?.PlatformAppTheme == AppTheme.Dark;

                var toast = new Popup
                {
                    Content = new Microsoft.Maui.Controls.Border
                    {
                        StrokeThickness = 0,
                        BackgroundColor = isDarkMode
                            ? Color.FromArgb("#333333")   // gris oscuro para dark theme
                            : Color.FromArgb("#E6E6E6"),  // gris casi blanco con tinte neutro
                        StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
                        {
                            CornerRadius = new Microsoft.Maui.CornerRadius(10)
                        },
                        Padding = new Microsoft.Maui.Thickness(16, 12),
                        Content = new Label
                        {
                            Text = message,
                            TextColor = isDarkMode ? Colors.White : Colors.Black,
                            FontSize = 14,
                            HorizontalTextAlignment = TextAlignment.Center
                        }
                    },
                    BackgroundColor = Colors.Transparent
                };

                // Nothing here waits for the user; the toast is closed by the timed CloseAsync
                // below.
                currentPage.ShowPopup(toast);

                // Delay para cerrar
                await Task.Delay(duration == ToastDuration.Short ? 2000 : 3500);
                // Short waits 2000 ms and Long waits 3500 ms before closing, and the returned task
                // completes only after the close, so awaiting ShowToastAsync holds the caller for
                // the whole display time.
                await toast.CloseAsync();
            }
            catch
            {
                // Silenciar errores de UI
            }
        }

        public async Task<bool> ShowConfirmationAsync(string title, string message, string accept = "Si", string cancel = "No")
        {
            try
            {
                var currentPage = App.GetCurrentPage();
                if (currentPage == null) return false;

                // With both buttons given, DisplayAlert yields true only when the accept button is
                // pressed.
                return await currentPage.DisplayAlert(title, message, accept, cancel);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<string?> ShowActionSheetAsync(string title, string cancel, params string[] options)
        {
            try
            {
                var currentPage = App.GetCurrentPage();
                if (currentPage == null) return null;

                // The null argument means no destructive button is shown.
                var result = await currentPage.DisplayActionSheet(title, cancel, null, options);
                // The cancel button's text maps to null, so an option whose text equals cancel
                // also comes back as null.
                return result == cancel ? null : result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task ShowAlertAsync(string title, string message, string accept = "OK")
        {
            try
            {
                var currentPage = App.GetCurrentPage();
                if (currentPage == null) return;

                await currentPage.DisplayAlert(title, message, accept);
            }
            catch (Exception)
            {
                // Silenciosamente manejar errores de UI
            }
        }

        public async Task ShowLoadingAsync(string message = "Cargando...")
        {
            try
            {
                // Si ya hay un popup de carga, cerrarlo primero
                if (_popup != null)
                {
                    // Closing first keeps a single tracked popup; overwriting _popup would lose
                    // the only reference to the old one and it could not be closed later.
                    await HideLoadingAsync();
                }

                var currentPage = App.GetCurrentPage();
                // The page check comes after the old popup is closed, so with no page any previous
                // loading popup is still closed and no new one is shown.
                if (currentPage == null) return;

                // Crear el LoadingView personalizado
                _loadingView = new LoadingView(message);

                // Crear el popup con el LoadingView
                _popup = new Popup
                {
                    Content = _loadingView,
                    CanBeDismissedByTappingOutsideOfPopup = false,
                    BackgroundColor = Colors.Transparent
                };

                // The page is dimmed with black at 0.4 alpha, and tapping outside is disabled on
                // both the popup and the options, so only HideLoadingAsync closes it.
                currentPage.ShowPopup(_popup, new PopupOptions
                {
                    CanBeDismissedByTappingOutsideOfPopup = false,
                    PageOverlayColor = Colors.Black.WithAlpha(0.4f) // Overlay semi-transparente
                });
            }
            catch (Exception)
            {
                // Silenciosamente manejar errores de UI
            }
        }

        public async Task HideLoadingAsync()
        {
            try
            {
                if (_popup != null)
                {
                    // Detener la animación primero
                    _loadingView?.StopAnimation();

                    // The fields are cleared only after CloseAsync completes; if it throws, they
                    // keep their values and the next Show or Hide call tries to close the same
                    // popup again.
                    await _popup.CloseAsync();

                    // Limpiar referencias
                    _popup = null;
                    _loadingView = null;
                }
            }
            catch (Exception)
            {
                // Silenciosamente manejar errores de UI
            }
        }

        public Task UpdateLoadingMessageAsync(string message)
        {
            throw new NotImplementedException();
        }
    }
}
