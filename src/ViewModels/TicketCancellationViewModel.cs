using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LoteriasApp.Models.Api;
using LoteriasApp.Services.Api;

namespace LoteriasApp.ViewModels;

public partial class TicketCancellationViewModel : ObservableObject
{
    private readonly ITicketApiService _ticketApi;
    private readonly IAuthSessionService _authSession;

    [ObservableProperty]
    private string _ticketCodeToSearch = string.Empty;

    [ObservableProperty]
    private string _anulationReason = string.Empty;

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

    public TicketCancellationViewModel(ITicketApiService ticketApi, IAuthSessionService authSession)
    {
        _ticketApi = ticketApi;
        _authSession = authSession;
    }

    [RelayCommand]
    private async Task CancelTicket()
    {
        var codigo = (TicketCodeToSearch ?? string.Empty).Trim();
        var motivo = (AnulationReason ?? string.Empty).Trim();

        if (string.IsNullOrEmpty(codigo))
        {
            MostrarResultado(false, "Ingrese o escanee el codigo del ticket.");
            return;
        }
        if (string.IsNullOrEmpty(motivo))
        {
            MostrarResultado(false, "Escriba el motivo de la anulacion.");
            return;
        }

        IsLoading = true;
        HasResult = false;
        try
        {
            var respuesta = await _ticketApi.AnulateTicketAsync(new AnulateTicketModel
            {
                UserId = await _authSession.GetUserIdAsync(),
                OwnerId = await _authSession.GetOwnerIdAsync(),
                Ticket = codigo,
                Reason = motivo
            });

            if (respuesta == null || !string.IsNullOrWhiteSpace(respuesta.Error) || !respuesta.success)
            {
                var error = !string.IsNullOrWhiteSpace(respuesta?.Error) ? respuesta!.Error : respuesta?.msg;
                MostrarResultado(false, string.IsNullOrWhiteSpace(error) ? $"No se pudo anular el ticket {codigo}." : error!);
                return;
            }

            MostrarResultado(true, string.IsNullOrWhiteSpace(respuesta.msg) ? $"Ticket {codigo} anulado." : respuesta.msg!);
            TicketCodeToSearch = string.Empty;
            AnulationReason = string.Empty;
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

    [RelayCommand]
    private void StartScanning()
    {
        HasResult = false;
        ScanningActive = true;
    }

    [RelayCommand]
    private void StopScanning() => ScanningActive = false;

    // la camara leyo el QR del ticket: el motivo lo escribe el vendedor antes de anular
    public void OnScanResult(string codigo)
    {
        ScanningActive = false;
        TicketCodeToSearch = codigo.Trim();
    }

    private void MostrarResultado(bool exito, string mensaje)
    {
        ResultSuccess = exito;
        ResultMessage = mensaje;
        HasResult = true;
    }
}
