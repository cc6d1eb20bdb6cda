using System.Collections.ObjectModel;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LoteriasApp.Models;
using LoteriasApp.Models.Api;
using LoteriasApp.Services;
using LoteriasApp.Services.Api;

namespace LoteriasApp.ViewModels;

public partial class CashierCloseViewModel : ObservableObject
{
    private readonly ITicketApiService _ticketApi;
    private readonly IAuthSessionService _authSession;
    private readonly IPrinterService _printerService;
    private readonly ITicketEscPos _ticketEscPos;
    private readonly IMessageService _messageService;

    private const int TicketWidth = 32;

    [ObservableProperty]
    private DateTime _selectedDate = DateTime.Today;

    [ObservableProperty]
    private DateTime _endDate = DateTime.Today;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _hasError;

    [ObservableProperty]
    private string _errorMessage = string.Empty;

    [ObservableProperty]
    private bool _hasData;

    [ObservableProperty]
    private string _vendorName = string.Empty;

    [ObservableProperty]
    private string _dateRange = string.Empty;

    [ObservableProperty] private decimal _ventas;
    [ObservableProperty] private decimal _comision;
    [ObservableProperty] private decimal _premios;
    [ObservableProperty] private decimal _resultado;
    [ObservableProperty] private decimal _pagosPremios;
    [ObservableProperty] private decimal _subTotal;
    [ObservableProperty] private decimal _deudaAnterior;
    [ObservableProperty] private decimal _pagosRealizados;
    [ObservableProperty] private decimal _balance;
    [ObservableProperty] private decimal _total;

    [ObservableProperty]
    private ObservableCollection<CuadreDetailView> _lotteryDetails = new();

    public CashierCloseViewModel(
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

    [RelayCommand]
    private async Task LoadData()
    {
        if (EndDate.Date < SelectedDate.Date)
        {
            MostrarError("La fecha final no puede ser anterior a la inicial.");
            HasData = false;
            return;
        }

        IsLoading = true;
        try
        {
            var desde = SelectedDate.ToString("dd/MM/yyyy");
            var hasta = EndDate.ToString("dd/MM/yyyy");
            var cuadre = await _ticketApi.GetCuadreResponseAsync(new CuadreModel
            {
                UserId = await _authSession.GetUserIdAsync(),
                OwnerId = await _authSession.GetOwnerIdAsync(),
                fecha_desde = desde,
                fecha_hasta = hasta
            });

            if (cuadre == null || !string.IsNullOrWhiteSpace(cuadre.Error))
            {
                MostrarError(cuadre?.Error ?? "No se pudo cargar el cuadre.");
                HasData = false;
                return;
            }

            VendorName = await _authSession.GetVendorNameAsync() ?? string.Empty;
            DateRange = desde == hasta ? desde : $"{desde} - {hasta}";
            Ventas = cuadre.Ventas;
            Comision = cuadre.Comision;
            Premios = cuadre.Premios;
            Resultado = cuadre.Resultado;
            PagosPremios = cuadre.PagosPremios;
            SubTotal = cuadre.SubTotal;
            DeudaAnterior = cuadre.DeudaAnterior;
            PagosRealizados = cuadre.PagosRealizados;
            Balance = cuadre.Balance;
            Total = cuadre.Total;
            LotteryDetails = new ObservableCollection<CuadreDetailView>(cuadre.Detalles.Select(CuadreDetailView.De));
            MostrarError(string.Empty);
            HasData = true;
        }
        catch (Exception ex)
        {
            MostrarError(ApiFailureText.DeExcepcion(ex));
            HasData = false;
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task ImprimirCuadre()
    {
        if (!HasData) return;

        try
        {
            var settings = await DatabaseService.GetConnection().Table<Settings>().FirstOrDefaultAsync();
            if (settings == null || string.IsNullOrWhiteSpace(settings.PrinterName) || settings.PrinterName == "Ninguna")
            {
                await _messageService.ShowAlertAsync("Imprimir", "No hay impresora elegida. Vaya a Configuracion y seleccione su impresora.", "OK");
                return;
            }

            var sb = new StringBuilder();
            sb.AppendLine("CUADRE DE CAJA");
            sb.AppendLine(VendorName);
            sb.AppendLine(DateRange);
            sb.AppendLine(new string('=', TicketWidth));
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
            sb.AppendLine(new string('=', TicketWidth));
            foreach (var d in LotteryDetails)
            {
                sb.AppendLine(Fila(d.LotteryName, d.Ventas));
                sb.AppendLine($"  Com {d.Comision:N2} Prem {d.Premios:N2}");
                sb.AppendLine(Fila("  Balance", d.Balance));
            }

            await _printerService.PrintAsync(_ticketEscPos.Construir(sb.ToString()), settings.PrinterName, settings.PrinterAddress);
            await _messageService.ShowToastAsync("Cuadre enviado a la impresora");
        }
        catch (Exception ex)
        {
            await _messageService.ShowAlertAsync("No se pudo imprimir", "El cuadre no salio por la impresora: " + ex.Message, "OK");
        }
    }

    private static string Fila(string izquierda, decimal monto)
    {
        var derecha = monto.ToString("N2");
        int libre = Math.Max(1, TicketWidth - derecha.Length - 1);
        if (izquierda.Length > libre) izquierda = izquierda.Substring(0, libre);
        return izquierda.PadRight(TicketWidth - derecha.Length) + derecha;
    }

    private void MostrarError(string mensaje)
    {
        ErrorMessage = mensaje;
        HasError = !string.IsNullOrEmpty(mensaje);
    }
}
