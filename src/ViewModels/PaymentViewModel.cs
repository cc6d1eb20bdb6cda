/*
 * Looks up a ticket by code, decides whether it can be paid, and pays it. ConsultarTicket clears
 * the previous lookup and queries the ticket inside the base class's ConsultarAsync. When the
 * ticket is payable, it fills the winning plays and the prize and sets HayTicketParaPagar, and
 * PayTicket only acts while that flag is set. LeerQr stops the scanner and feeds the scanned code
 * into the same lookup.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LoteriasApp.Helpers;
using LoteriasApp.Models.Api;
using LoteriasApp.Models.Enums;
using LoteriasApp.Services.Api;

namespace LoteriasApp.ViewModels;

public partial class PaymentViewModel : TicketPorCodigoViewModel
{
    [ObservableProperty]
    private bool _hayTicketParaPagar;

    [ObservableProperty]
    private string _ticketConsultado = string.Empty;

    [ObservableProperty]
    private string _fechaDelTicket = string.Empty;

    [ObservableProperty]
    private ObservableCollection<LotterySaleItemData> _jugadasGanadoras = new();

    [ObservableProperty]
    private decimal _premioTotal;

    public PaymentViewModel(ITicketApiService ticketApi) : base(ticketApi)
    {
    }

    [RelayCommand]
    private async Task ConsultarTicket()
    {
        var codigo = (TicketCodeToSearch ?? string.Empty).Trim();
        // The previous ticket is cleared first, so a failed lookup never leaves an old ticket
        // payable.
        HayTicketParaPagar = false;
        JugadasGanadoras.Clear();
        PremioTotal = 0;

        if (string.IsNullOrEmpty(codigo))
        {
            MostrarResultado(false, "Ingrese o escanee el codigo del ticket.");
            return;
        }

        await ConsultarAsync(async () =>
        {
            var respuesta = await _ticketApi.GetTicketDetailsAsync(new TicketQueryModel { Ticket = codigo });

            if (!string.IsNullOrWhiteSpace(respuesta?.Error))
            {
                MostrarResultado(false, respuesta!.Error);
                return;
            }

            var venta = respuesta?.Sales?.FirstOrDefault();
            // The order of the arms matters. Paid and cancelled tickets are refused first, then
            // any other status with a prize is payable (null reason), even Active. An Active
            // ticket without a prize has no results yet, and anything else has no prize. For
            // example, Loser with PrizeAmount 0 gives no prize, while Winner with 500 is payable.
            var motivo = venta == null ? $"No se encontro el ticket {codigo}. Verifique el codigo."
                : (TicketStatus)venta.Status switch
                {
                    TicketStatus.Paid => $"El ticket {codigo} ya fue pagado.",
                    TicketStatus.Cancelled => $"El ticket {codigo} esta anulado.",
                    _ when venta.PrizeAmount > 0 => null,
                    TicketStatus.Active => $"El ticket {codigo} todavia no tiene resultados.",
                    _ => $"El ticket {codigo} no tiene premio."
                };
            if (motivo != null)
            {
                MostrarResultado(false, motivo);
                return;
            }

            TicketConsultado = venta!.Ticket;
            FechaDelTicket = venta.CreatedDate.ToString("dd/MM/yyyy hh:mm tt");
            // Only plays with a prize are listed, while PremioTotal takes the ticket's own
            // PrizeAmount.
            foreach (var jugada in venta.LotterySaleItems.Where(j => j.PrizeAmount > 0))
                JugadasGanadoras.Add(jugada);
            PremioTotal = venta.PrizeAmount;
            HayTicketParaPagar = true;
        });
    }

    [RelayCommand]
    private async Task PayTicket()
    {
        if (!HayTicketParaPagar) return;

        await ConsultarAsync(async () =>
        {
            var respuesta = await _ticketApi.PayTicketAsync(new AnulateTicketModel { Ticket = TicketConsultado });
            // The flag drops before the response is checked, so the same lookup cannot be paid
            // twice even if the call was refused.
            HayTicketParaPagar = false;
            if (!Aceptado(respuesta, $"No se pudo pagar el ticket {TicketConsultado}.")) return;

            // When the server reports no positive amount, the prize from the lookup is shown
            // instead.
            var monto = respuesta!.amount > 0 ? respuesta.amount : PremioTotal;
            MostrarResultado(true, $"Ticket {TicketConsultado} pagado. Entregue {Moneda.Fmt(monto)}.");
            TicketCodeToSearch = string.Empty;
        });
    }

    [RelayCommand]
    private async Task LeerQr(string codigo)
    {
        ScanningActive = false;
        TicketCodeToSearch = (codigo ?? string.Empty).Trim();
        await ConsultarTicket();
    }

    public void OnScanResult(string codigo) => LeerQrCommand.Execute(codigo);
}
