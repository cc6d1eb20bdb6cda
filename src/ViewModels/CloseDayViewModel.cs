using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LoteriasApp.Models.Api;
using LoteriasApp.Services.Api;

namespace LoteriasApp.ViewModels;

public partial class CloseDayViewModel : ObservableObject
{
    private readonly ITicketApiService _ticketApi;
    private readonly IAuthSessionService _authSession;

    [ObservableProperty]
    private DateTime _rangeStartDate = DateTime.Today;

    [ObservableProperty]
    private DateTime _rangeEndDate = DateTime.Today;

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
    [ObservableProperty] private decimal _total;

    [ObservableProperty]
    private ObservableCollection<CuadreDetailView> _details = new();

    public CloseDayViewModel(ITicketApiService ticketApi, IAuthSessionService authSession)
    {
        _ticketApi = ticketApi;
        _authSession = authSession;
        _ = IniciarAsync();
    }

    // el rango empieza en el periodo abierto (del ultimo cierre a hoy); sin periodo, hoy
    private async Task IniciarAsync()
    {
        IsLoading = true;
        var periodo = await _ticketApi.GetPeriodoAbiertoAsync();
        if (periodo is { } p)
        {
            RangeStartDate = p.desde;
            RangeEndDate = p.hasta;
        }
        await LoadSummaryCommand.ExecuteAsync(null);
    }

    [RelayCommand]
    private async Task LoadSummary()
    {
        if (RangeEndDate.Date < RangeStartDate.Date)
        {
            MostrarError("La fecha final no puede ser anterior a la inicial.");
            HasData = false;
            return;
        }

        IsLoading = true;
        try
        {
            var desde = RangeStartDate.ToString("dd/MM/yyyy");
            var hasta = RangeEndDate.ToString("dd/MM/yyyy");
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
            Total = cuadre.Total;
            Details = new ObservableCollection<CuadreDetailView>(cuadre.Detalles.Select(CuadreDetailView.De));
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

    private void MostrarError(string mensaje)
    {
        ErrorMessage = mensaje;
        HasError = !string.IsNullOrEmpty(mensaje);
    }
}
