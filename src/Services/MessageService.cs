/*
 * Shows user feedback through the current MAUI page and the CommunityToolkit: toasts, alerts,
 * confirmations, action sheets and one blocking loading popup. When App.GetCurrentPage() yields no
 * page, the dialog methods do nothing and return false or null where a result is expected. The
 * loading popup is held in one field, so showing a new one first closes the old one, and hiding it
 * clears the field.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Graphics;

namespace LoteriasApp.Services
{
    public class MessageService : IMessageService
    {
        private CustomLoadingPopup _loadingPopup;
        public async Task ShowToastAsync(string message, ToastDuration duration = ToastDuration.Short)
        {
            var toast = Toast.Make(message, duration, 14);
            await toast.Show();
        }

        public async Task<bool> ShowConfirmationAsync(string title, string message,
            string accept = "Si", string cancel = "No")
        {
            var page = App.GetCurrentPage();
            if (page == null) return false;

            return await page.DisplayAlert(title, message, accept, cancel);
        }

        public async Task<string> ShowActionSheetAsync(string title, string cancel,
            params string[] options)
        {
            var page = App.GetCurrentPage();
            if (page == null) return null;

            var action = await page.DisplayActionSheet(title, cancel, null, options);
            // The cancel button's text is mapped to null, so an option whose text equals cancel is
            // also reported as null.
            return action == cancel ? null : action;
        }

        public async Task ShowAlertAsync(string title, string message,
            string accept = "OK")
        {
            var page = App.GetCurrentPage();
            if (page == null) return;

            await page.DisplayAlert(title, message, accept);
        }

        public async Task ShowLoadingAsync(string message = "Cargando...")
        {
            // Only one loading popup exists at a time; an open one is closed before the new one
            // replaces it.
            if (_loadingPopup != null)
            {
                await HideLoadingAsync();
            }

            var page = App.GetCurrentPage();
            if (page == null) return;

            _loadingPopup = new CustomLoadingPopup(message);
            // Tapping outside cannot dismiss it, so it stays until HideLoadingAsync closes it.
            page.ShowPopup(_loadingPopup, new PopupOptions
            {
                CanBeDismissedByTappingOutsideOfPopup = false,
                PageOverlayColor = Colors.Black.WithAlpha(.4f) // Overlay semitransparente
            });
        }

        /// <summary>
        /// Does nothing when no popup is showing.
        /// </summary>
        public async Task UpdateLoadingMessageAsync(string message)
        {
            if (_loadingPopup != null)
            {
                _loadingPopup.UpdateMessage(message);
            }
        }

        public async Task HideLoadingAsync()
        {
            if (_loadingPopup != null)
            {
                await _loadingPopup.CloseAsync();
                _loadingPopup = null;
            }
        }
    }
}
