/*
 * Shows a cashier close for a chosen date range and prints it as a receipt. LoadData asks the base
 * class loader for the summary from SelectedDate to EndDate, then copies its payment, debt and
 * balance figures and the per-lottery rows into bindable properties. ImprimirCuadre reads the
 * saved printer from the local Settings row, lays out fixed-width text with SaleViewModel's ticket
 * helpers, and sends it through the ticket builder to the printer service. Printing uses these
 * properties and the base class totals, so LoadData must run before ImprimirCuadre.
 */
using System.Collections.ObjectModel;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LoteriasApp.Models;
using LoteriasApp.Services;
using LoteriasApp.Services.Api;

namespace LoteriasApp.ViewModels;

public partial class CashierCloseViewModel : CuadreViewModel
{
    private readonly IPrinterService _printerService;
    private readonly ITicketEscPos _ticketEscPos;
    private readonly IMessageService _messageService;

    [ObservableProperty]
    private DateTime _selectedDate = DominicanTime.Today;

    [ObservableProperty]
    private DateTime _endDate = DominicanTime.Today;

    [ObservableProperty] private decimal _pagosPremios;
    [ObservableProperty] private decimal _subTotal;
    [ObservableProperty] private decimal _deudaAnterior;
    [ObservableProperty] private decimal _pagosRealizados;
    [ObservableProperty] private decimal _balance;

    [ObservableProperty]
    private ObservableCollection<CuadreDetailView> _lotteryDetails = new();

    public CashierCloseViewModel(
        ITicketApiService ticketApi,
        IAuthSessionService authSession,
        IPrinterService printerService,
        ITicketEscPos ticketEscPos,
        IMessageService messageService) : base(ticketApi, authSession)
    {
        _printerService = printerService;
        _ticketEscPos = ticketEscPos;
        _messageService = messageService;
    }

    [RelayCommand]
    private async Task LoadData()
    {
        // A null result from CargarCuadreAsync returns early, which leaves the previous figures
        // and rows on screen unchanged.
        if (await CargarCuadreAsync(SelectedDate, EndDate) is not { } cuadre) return;
        PagosPremios = cuadre.PagosPremios;
        SubTotal = cuadre.SubTotal;
        DeudaAnterior = cuadre.DeudaAnterior;
        PagosRealizados = cuadre.PagosRealizados;
        Balance = cuadre.Balance;
        LotteryDetails = new ObservableCollection<CuadreDetailView>(cuadre.Detalles);
    }

    [RelayCommand]
    private async Task ImprimirCuadre()
    {
        // Nothing prints until a summary is loaded; HasData comes from the base class.
        if (!HasData) return;

        try
        {
            var settings = await DatabaseService.GetConnection().Table<Settings>().FirstOrDefaultAsync();
            // A missing row, a blank name, or the literal "Ninguna" all count as no printer
            // chosen, and the user is sent to Settings instead of printing.
            if (settings == null || string.IsNullOrWhiteSpace(settings.PrinterName) || settings.PrinterName == "Ninguna")
            {
                await _messageService.ShowAlertAsync("Imprimir", "No hay impresora elegida. Vaya a Configuracion y seleccione su impresora.", "OK");
                return;
            }

            var sb = new StringBuilder();
            sb.AppendLine("CUADRE DE CAJA");
            sb.AppendLine(VendorName);
            sb.AppendLine(DateRange);
            sb.AppendLine(new string('=', SaleViewModel.TicketWidth));
            sb.AppendLine(Fila("Ventas", Ventas));
            sb.AppendLine(Fila("Comision", Comision));
            sb.AppendLine(Fila("Premios", Premios));
            sb.AppendLine(Fila("Resultado", Resultado));
            sb.AppendLine(Fila("Pagos de premios", PagosPremios));
            sb.AppendLine(Fila("Subtotal", SubTotal));
            sb.AppendLine(Fila("Deuda anterior", DeudaAnterior));
            sb.AppendLine(Fila("Pagos realizados", PagosRealizados));
            sb.AppendLine(Fila("Balance", Balance));
            sb.AppendLine(Fila("TOTAL", Total));
            sb.AppendLine(new string('=', SaleViewModel.TicketWidth));
            foreach (var d in LotteryDetails)
            {
                sb.AppendLine(Fila(d.LotteryName, d.Ventas));
                // Commission and prizes share one indented line, formatted with N2 directly rather
                // than through Fila.
                sb.AppendLine($"  Com {d.Comision:N2} Prem {d.Premios:N2}");
                sb.AppendLine(Fila("  Balance", d.Balance));
            }

            // The whole text is built and sent in one call with both the saved name and address,
            // so any exception from building or printing lands in the catch below.
            await _printerService.PrintAsync(_ticketEscPos.Construir(sb.ToString()), settings.PrinterName, settings.PrinterAddress);
            await _messageService.ShowToastAsync("Cuadre enviado a la impresora");
        }
        catch (Exception ex)
        {
            // Failures are shown as an alert with the exception message rather than propagated out
            // of the command.
            await _messageService.ShowAlertAsync("No se pudo imprimir", "El cuadre no salio por la impresora: " + ex.Message, "OK");
        }
    }

    /// <summary>
    /// Formats the amount with N2 under the current culture (1234.5 becomes 1,234.50 in an English
    /// culture) and hands label and amount to SaleViewModel.TicketRow for the row layout.
    /// </summary>
    private static string Fila(string izquierda, decimal monto) => SaleViewModel.TicketRow(izquierda, monto.ToString("N2"));
}
