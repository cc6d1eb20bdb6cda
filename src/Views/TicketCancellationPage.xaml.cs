/*
 * Shows the ticket cancellation screen, asks for camera permission each time it appears, and
 * passes the first decoded barcode value to the view model's OnScanResult on the main thread,
 * skipping detections that arrive while one is still being handled.
 */
using LoteriasApp.Services;
using LoteriasApp.ViewModels;
using ZXing.Net.Maui;

namespace LoteriasApp.Views;

public partial class TicketCancellationPage : ContentPage
{
    private int _procesandoLectura;

    public TicketCancellationPage(TicketCancellationViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (!await PermissionHelper.EnsureCameraAsync())
        {
            await DisplayAlert("Camara",
                "Se necesita permiso de camara para escanear el codigo QR del ticket.",
                "Entendido");
        }
    }

    private async void CameraView_BarcodeDetected(object? sender, BarcodeDetectionEventArgs e)
    {
        var codigo = e?.Results?.FirstOrDefault()?.Value;

        if (string.IsNullOrWhiteSpace(codigo)) return;
        // Exchange returns the previous flag value, so a 1 means another read is still in
        // progress.
        if (Interlocked.Exchange(ref _procesandoLectura, 1) == 1) return;

        try
        {
            if (BindingContext is not TicketCancellationViewModel vm) return;

            await MainThread.InvokeOnMainThreadAsync(() => vm.OnScanResult(codigo));
        }
        finally
        {
            // Reset in finally so later scans still run after an exception.
            Interlocked.Exchange(ref _procesandoLectura, 0);
        }
    }
}
