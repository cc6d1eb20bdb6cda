/*
 * Holds the code entry, scanner flag, loading flag and result message shared by ticket-by-code
 * screens. A subclass runs its request through ConsultarAsync, which marks loading, hides the
 * previous result and turns any exception into a failure message. It then uses Aceptado to judge
 * the response, and Aceptado or the subclass shows the outcome through MostrarResultado.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LoteriasApp.Models.Api;
using LoteriasApp.Services.Api;

namespace LoteriasApp.ViewModels;

// Un ticket que se escribe o se escanea y lo que contesto el servidor (Pagar y Anular)
public abstract partial class TicketPorCodigoViewModel : ObservableObject
{
    protected readonly ITicketApiService _ticketApi;

    [ObservableProperty]
    private string _ticketCodeToSearch = string.Empty;

    [ObservableProperty]
    private bool _scanningActive;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _hasResult;

    [ObservableProperty]
    private bool _resultSuccess;

    [ObservableProperty]
    private string _resultMessage = string.Empty;

    protected TicketPorCodigoViewModel(ITicketApiService ticketApi) => _ticketApi = ticketApi;

    [RelayCommand]
    private void StartScanning()
    {
        HasResult = false;
        ScanningActive = true;
    }

    [RelayCommand]
    private void StopScanning() => ScanningActive = false;

    protected void MostrarResultado(bool exito, string mensaje)
    {
        ResultSuccess = exito;
        ResultMessage = mensaje;
        // HasResult is set last, so the result appears with its new flag and message already in
        // place.
        HasResult = true;
    }

    protected async Task ConsultarAsync(Func<Task> consulta)
    {
        IsLoading = true;
        HasResult = false;
        try
        {
            await consulta();
        }
        catch (Exception ex)
        {
            MostrarResultado(false, ApiFailureText.DeExcepcion(ex));
        }
        finally
        {
            IsLoading = false;
        }
    }

    // si el servidor no acepto el pago o la anulacion, muestra su motivo
    protected bool Aceptado(AnulateTicketResponse? respuesta, string fallo)
    {
        // A response is accepted only when it exists, has no Error text and has success set.
        // Otherwise the shown reason is Error, then msg, then the caller's fallo. For example,
        // success false with an empty Error and msg "Vencido" shows "Vencido", and a null response
        // shows fallo.
        if (respuesta != null && string.IsNullOrWhiteSpace(respuesta.Error) && respuesta.success) return true;
        var error = !string.IsNullOrWhiteSpace(respuesta?.Error) ? respuesta!.Error : respuesta?.msg;
        MostrarResultado(false, string.IsNullOrWhiteSpace(error) ? fallo : error!);
        return false;
    }
}
