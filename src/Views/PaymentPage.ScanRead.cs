/*
 * Passes the first non-blank barcode value to the bound PaymentViewModel on the main thread,
 * ignoring detections that arrive while one is still being handled.
 */
using LoteriasApp.ViewModels;
using Microsoft.Maui.ApplicationModel;

namespace LoteriasApp.Views
{
    public partial class PaymentPage : ContentPage
    {
        private async void OnScanRead(object? sender, ZXing.Net.Maui.BarcodeDetectionEventArgs e)
        {
            var codigo = e?.Results?.FirstOrDefault()?.Value;
            if (string.IsNullOrWhiteSpace(codigo))
                return;

            // Sets the flag and reads its old value in one atomic step, so a concurrent detection
            // sees 1 and is dropped.
            if (Interlocked.Exchange(ref _procesandoLectura, 1) == 1)
                return;

            try
            {
                var vm = BindingContext as PaymentViewModel;
                if (vm == null)
                    return;

                await MainThread.InvokeOnMainThreadAsync(() => vm.OnScanResult(codigo));
            }
            finally
            {
                // Clears the flag even when no view model is bound or OnScanResult throws, so
                // later scans are not blocked.
                Interlocked.Exchange(ref _procesandoLectura, 0);
            }
        }
    }
}
