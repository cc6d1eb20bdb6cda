/*
 * Shows a payment page bound to a PaymentViewModel, asks for camera permission when it appears,
 * and passes the first non-blank scanned value to the view model's LeerQrCommand. A flag shared by
 * detection events drops any scan that arrives while another is still being handled.
 */
using LoteriasApp.Services;
using LoteriasApp.ViewModels;
using ZXing.Net.Maui;

namespace LoteriasApp.Views;

public partial class PaymentPage: ContentPage
{
    /// <summary>
    /// 0 means idle and 1 means a scan is being handled.
    /// </summary>
    private int _procesandoLectura;

    public PaymentPage(PaymentViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        var permitida = await PermissionHelper.EnsureCameraAsync();
        if (!permitida)
        {
            await DisplayAlert("Camara", "Se necesita permiso de camara para escanear el codigo QR del ticket.", "Entendido");
        }
    }

    private async void CameraView_BarcodeDetected(object? sender, BarcodeDetectionEventArgs e)
    {
        // Exchange sets 1 and returns the old value, so a result of 1 means another scan holds the
        // flag.
        if (Interlocked.Exchange(ref _procesandoLectura, 1) == 1)
        {
            return;
        }

        var codigo = e.Results.Select(x => x.Value?.Trim()).FirstOrDefault(x => !string.IsNullOrWhiteSpace(x));
        if (string.IsNullOrWhiteSpace(codigo))
        {
            // Releases the flag so a blank result does not block later scans.
            _ = Interlocked.Exchange(ref _procesandoLectura, 0);
            return;
        }

        if (BindingContext is PaymentViewModel viewModel && viewModel.LeerQrCommand.CanExecute(codigo))
        {
            viewModel.LeerQrCommand.Execute(codigo);
        }

        try
        {
            // Keeps the flag held for 500 ms, so repeated detections of the same code are ignored.
            await Task.Delay(500);
        }
        finally
        {
            _ = Interlocked.Exchange(ref _procesandoLectura, 0);
        }
    }
}
