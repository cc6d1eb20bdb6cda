/*
 * Cancels a ticket. It checks the code and the reason locally, then sends both to the ticket API
 * inside the base class's ConsultarAsync. On acceptance it shows the server's message and clears
 * the form.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LoteriasApp.Models.Api;
using LoteriasApp.Services.Api;

namespace LoteriasApp.ViewModels;

public partial class TicketCancellationViewModel : TicketPorCodigoViewModel
{
    [ObservableProperty]
    private string _anulationReason = string.Empty;

    public TicketCancellationViewModel(ITicketApiService ticketApi) : base(ticketApi)
    {
    }

    [RelayCommand]
    private async Task CancelTicket()
    {
        // Null and whitespace-only input both end up empty here, so the checks below reject them
        // before any request is made.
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

        await ConsultarAsync(async () =>
        {
            var respuesta = await _ticketApi.AnulateTicketAsync(new AnulateTicketModel { Ticket = codigo, Reason = motivo });
            if (!Aceptado(respuesta, $"No se pudo anular el ticket {codigo}.")) return;

            MostrarResultado(true, string.IsNullOrWhiteSpace(respuesta!.msg) ? $"Ticket {codigo} anulado." : respuesta.msg!);
            // The fields are cleared only after a successful cancellation, so after a refusal or
            // an error the seller can retry without retyping.
            TicketCodeToSearch = string.Empty;
            AnulationReason = string.Empty;
        });
    }

    // la camara leyo el QR del ticket: el motivo lo escribe el vendedor antes de anular
    public void OnScanResult(string codigo)
    {
        ScanningActive = false;
        TicketCodeToSearch = codigo.Trim();
    }
}
