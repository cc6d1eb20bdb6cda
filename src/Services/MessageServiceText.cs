/*
 * Implements the same message service contract. Toasts go through CommunityToolkit's Toast, and
 * the loading indicator is a CustomLoadingPopup held in one field. ShowLoadingAsync closes any
 * open indicator through HideLoadingAsync before showing a new one on the page from
 * App.GetCurrentPage(). Dialogs use the page's DisplayAlert and DisplayActionSheet, and every
 * shown method catches exceptions, returning false, null or nothing.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Extensions;
using Microsoft.Maui.Graphics;

namespace LoteriasApp.Services
{
    public class MessageServiceText : IMessageService
    {
        /// <summary>
        /// Non-null while a loading popup is treated as open; ShowLoadingAsync and HideLoadingAsync
        /// both check it.
        /// </summary>
        private CustomLoadingPopup? _loadingPopup;

        public async Task ShowToastAsync(string message, ToastDuration duration = ToastDuration.Short)
        {
            try
            {
                // Unlike the dialogs, the toast does not need the current page, so it is attempted
                // even when no page is available.
                var toast = Toast.Make(message, duration);
                await toast.Show();
            }
            catch (Exception)
            {
                // Silenciosamente manejar errores de UI
            }
        }

        public async Task<bool> ShowConfirmationAsync(string title, string message, string accept = "Si", string cancel = "No")
        {
            try
            {
                var currentPage = App.GetCurrentPage();
                if (currentPage == null) return false;

                // DisplayAlert returns true only when the accept button is pressed; a missing page
                // or an exception gives false.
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

                var result = await currentPage.DisplayActionSheet(title, cancel, null, options);
                // The cancel text maps to null, so an option whose text equals cancel is also
                // reported as null.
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
                if (_loadingPopup != null)
                {
                    // Closing first means only one popup is tracked at a time; otherwise the old
                    // reference would be overwritten and could never be closed.
                    await HideLoadingAsync();
                }

                var currentPage = App.GetCurrentPage();
                // Checked after the old popup is closed, so with no page the previous indicator is
                // still removed and no new one appears.
                if (currentPage == null) return;

                // Crear y mostrar el popup personalizado
                _loadingPopup = new CustomLoadingPopup(message);

                // Mostrar el popup sin permitir cerrar tocando fuera
                currentPage.ShowPopup(_loadingPopup, new CommunityToolkit.Maui.PopupOptions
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
                if (_loadingPopup != null)
                {
                    // Cerrar el popup
                    await _loadingPopup.CloseAsync();
                    // The field is cleared only after a successful close; if CloseAsync throws, it
                    // stays set and later calls try to close the same popup again.
                    _loadingPopup = null;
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
