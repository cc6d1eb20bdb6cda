/*
 * Declares user-facing messaging: short or long toasts, alerts, yes/no confirmations, action
 * sheets, and a loading indicator whose text can change while it is shown.
 */
using CommunityToolkit.Maui.Core;
using System.Threading.Tasks;

namespace LoteriasApp.Services
{
    public interface IMessageService
    {
        Task ShowToastAsync(string message, ToastDuration duration = ToastDuration.Short);
        
        /// <summary>
        /// Button labels default to Spanish yes and no.
        /// </summary>
        Task<bool> ShowConfirmationAsync(
            string title, 
            string message, 
            string accept = "Sí", 
            string cancel = "No");
            
        Task<string> ShowActionSheetAsync(
            string title, 
            string cancel, 
            params string[] options);

        Task ShowAlertAsync(
            string title,
            string message,
            string accept = "OK");

        /// <summary>
        /// The default text is Spanish; HideLoadingAsync is the matching call that removes the
        /// indicator.
        /// </summary>
        Task ShowLoadingAsync(string message = "Cargando...");
        Task HideLoadingAsync();
        Task UpdateLoadingMessageAsync(string message);
    }
}
