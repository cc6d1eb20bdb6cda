/*
 * Backs the ticket history screen. It searches the vendor's tickets by date range or by ticket
 * code, builds a summary line, and reprints a chosen ticket. Both searches go through BuscarAsync,
 * which also sends the session's user id as a filter. A reprint reads the printer settings from
 * the local database and builds the ticket text. It then turns that text into printer bytes,
 * prints them, and notifies the server. Finally it shows the server's message, or a default toast.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LoteriasApp.Helpers;
using LoteriasApp.Models;
using LoteriasApp.Models.Api;
using LoteriasApp.Models.Enums;
using LoteriasApp.Services;
using LoteriasApp.Services.Api;

namespace LoteriasApp.ViewModels;

public partial class TicketsHistoryViewModel : CargaViewModel
{
    private readonly ITicketApiService _ticketApi;
    private readonly IAuthSessionService _authSession;
    private readonly IPrinterService _printerService;
    private readonly ITicketEscPos _ticketEscPos;
    private readonly IMessageService _messageService;

    /// <summary>
    /// Both dates start at today in Dominican time, so the first load covers a single day.
    /// </summary>
    [ObservableProperty]
    private DateTime _startDate = DominicanTime.Today;

    [ObservableProperty]
    private DateTime _endDate = DominicanTime.Today;

    [ObservableProperty]
    private string _ticketFilter = string.Empty;

    [ObservableProperty]
    private ObservableCollection<SaleView> _ticketsList = new();

    [ObservableProperty]
    private string _summaryText = string.Empty;

    public TicketsHistoryViewModel(
        ITicketApiService ticketApi,
        IAuthSessionService authSession,
        IPrinterService printerService,
        ITicketEscPos ticketEscPos,
        IMessageService messageService)
    {
        _ticketApi = ticketApi;
        _authSession = authSession;
        _printerService = printerService;
        _ticketEscPos = ticketEscPos;
        _messageService = messageService;
    }

    public Task LoadAsync() => LoadTicketsCommand.ExecuteAsync(null);

    [RelayCommand]
    private Task LoadTickets() => BuscarAsync(string.Empty);

    /// <summary>
    /// Trimming turns a filter of only spaces into an empty code, and an empty code falls back to
    /// the date-range search.
    /// </summary>
    [RelayCommand]
    private Task SearchByTicket() => BuscarAsync((TicketFilter ?? string.Empty).Trim());

    // sin codigo: los tickets del vendedor entre las dos fechas; con codigo: ese ticket, de cualquier dia
    private async Task BuscarAsync(string codigo)
    {
        IsLoading = true;
        try
        {
            // With a code, both date fields are sent empty so only the code matters; without a
            // code, the two dates are sent as day/month/year text.
            var respuesta = await _ticketApi.GetTicketDetailsAsync(new TicketQueryModel
            {
                date = codigo.Length > 0 ? string.Empty : StartDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                dateEnd = codigo.Length > 0 ? string.Empty : EndDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                Ticket = codigo,
                UserFilter = await _authSession.GetUserIdAsync()
            });

            if (respuesta == null || !string.IsNullOrWhiteSpace(respuesta.Error))
            {
                MostrarError(respuesta?.Error ?? "No se pudo cargar el historial.");
                return;
            }

            MostrarError(string.Empty);
            // Tickets are sorted newest first and each record is wrapped in a SaleView for
            // display.
            var ventas = respuesta.Sales.OrderByDescending(v => v.CreatedDate).Select(v => new SaleView(v)).ToList();
            TicketsList = new ObservableCollection<SaleView>(ventas);

            // Cancelled tickets are left out of the sold sum but still count toward the ticket
            // total and the prizes. For example, tickets of 100 and 50 with the 50 one cancelled
            // give "2 tickets · Vendido" with Moneda.Fmt of 100.
            var vendido = ventas.Where(v => v.Estado != TicketStatus.Cancelled).Sum(v => v.TotalAmount);
            // The not-found text appears only for a code search with no results; an empty date
            // search shows "0 tickets".
            SummaryText = codigo.Length > 0 && ventas.Count == 0
                ? $"No se encontro el ticket {codigo}"
                : $"{ventas.Count} tickets · Vendido {Moneda.Fmt(vendido)} · Premios {Moneda.Fmt(ventas.Sum(v => v.Prize))}";
        }
        catch (Exception ex)
        {
            MostrarError(ApiFailureText.DeExcepcion(ex));
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task ReprintTicket(SaleView? venta)
    {
        if (venta == null) return;

        try
        {
            var settings = await DatabaseService.GetConnection().Table<Settings>().FirstOrDefaultAsync();
            // A stored printer name of "Ninguna" is treated the same as no printer.
            if (settings == null || string.IsNullOrWhiteSpace(settings.PrinterName) || settings.PrinterName == "Ninguna")
            {
                await _messageService.ShowAlertAsync("Reimprimir", "No hay impresora elegida. Vaya a Configuracion y seleccione su impresora.", "OK");
                return;
            }

            // If building or printing throws, the catch shows an alert and the server notification
            // is never sent.
            var bytes = _ticketEscPos.Construir(await TextoDelTicketAsync(venta.Venta), venta.TicketCode);
            await _printerService.PrintAsync(bytes, settings.PrinterName, settings.PrinterAddress);

            var aviso = await _ticketApi.SendNotificationAsync(new NotificationModel { Ticket = venta.TicketCode });

            // The server's message is used only when success is true and msg is not blank;
            // otherwise the default reprint text is shown.
            await _messageService.ShowToastAsync(aviso?.success == true && !string.IsNullOrWhiteSpace(aviso.msg)
                ? aviso.msg!
                : "Ticket " + venta.TicketCode + " reimpreso");
        }
        catch (Exception ex)
        {
            // This catch also covers failures in the notification call and the toast, so the alert
            // can appear after a successful print.
            await _messageService.ShowAlertAsync("No se pudo reimprimir", "El ticket " + venta.TicketCode + " no salio por la impresora: " + ex.Message, "OK");
        }
    }

    /// <summary>
    /// The ticket text holds the vendor name, an optional slogan, a reprint marker, the date and
    /// the code. Then come the plays grouped by lottery, a dashed line and the total.
    /// </summary>
    private async Task<string> TextoDelTicketAsync(LotterySaleData venta)
    {
        var sb = new StringBuilder();
        sb.AppendLine(await _authSession.GetVendorNameAsync() ?? string.Empty);
        var slogan = await _authSession.GetSloganAsync();
        if (!string.IsNullOrWhiteSpace(slogan)) sb.AppendLine(slogan);
        sb.AppendLine("*** REIMPRESION ***");
        sb.AppendLine($"Fecha: {venta.CreatedDate:dd/MM/yyyy hh:mm tt}");
        sb.AppendLine($"Ticket: {venta.Ticket}");

        // The group key prefers the local lottery's name, then Loteria, then "LOTERIA", and is
        // upper-cased so names that differ only in case share a group. Each group header carries
        // the sum of that group's played amounts.
        foreach (var grupo in venta.LotterySaleItems.GroupBy(j => (j.LotteryLocal?.Name ?? j.Loteria ?? "LOTERIA").ToUpperInvariant()))
        {
            sb.AppendLine(new string('=', SaleViewModel.TicketWidth));
            sb.AppendLine(SaleViewModel.TicketRow(grupo.Key + ":", $"{grupo.Sum(j => j.PlayedAmount):N2}"));
            sb.AppendLine(new string('=', SaleViewModel.TicketWidth));
            foreach (var j in grupo)
            {
                // The mode shows ModeCode when it is non-empty, otherwise the mode's Name,
                // otherwise nothing. The Trim below removes the trailing space when the mode is
                // empty.
                var modo = j.LotteryMode?.ModeCode is { Length: > 0 } codigo ? codigo : j.LotteryMode?.Name ?? string.Empty;
                sb.AppendLine(SaleViewModel.TicketRow((Jugadas.FormatoNumero(j.PlayedNumbers, j.LotteryModeId) + " " + modo).Trim(), $"{j.PlayedAmount:N2}"));
            }
        }

        // TOTAL prints the sale's stored TotalAmount, not a sum of the printed lines.
        sb.AppendLine(new string('-', SaleViewModel.TicketWidth));
        sb.AppendLine(SaleViewModel.TicketRow("TOTAL", $"{venta.TotalAmount:N2}"));
        return sb.ToString();
    }
}
