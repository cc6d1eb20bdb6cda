/*
 * Drives the home screen. It loads the vendor and user names and today's totals, and it exposes
 * commands that move to other Shell routes. Loading starts from the constructor and runs again
 * each time LoadDataCommand executes. The names are read before connectivity is checked, so they
 * still appear offline. The totals come from the server's cuadre with both dates set to today in
 * Dominican time.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LoteriasApp.Models.Api;
using LoteriasApp.Services.Api;

namespace LoteriasApp.ViewModels;

public partial class MainViewModel : CargaViewModel
{
    private readonly IAuthSessionService _authSession;
    private readonly ITicketApiService _ticketApi;

    [ObservableProperty]
    private bool _isOffline;

    [ObservableProperty]
    private string _vendorName = string.Empty;

    [ObservableProperty]
    private string _userName = string.Empty;

    [ObservableProperty]
    private string _currentDate = string.Empty;

    [ObservableProperty]
    private decimal _totalSales;

    [ObservableProperty]
    private decimal _totalCommission;

    [ObservableProperty]
    private decimal _totalPrizes;

    [ObservableProperty]
    private decimal _balance;

    public MainViewModel(IAuthSessionService authSession, ITicketApiService ticketApi)
    {
        _authSession = authSession;
        _ticketApi = ticketApi;
        // The constructor does not wait for the load and discards the task. LoadData catches its
        // own exceptions and shows them as an error.
        _ = LoadDataCommand.ExecuteAsync(null);
    }

    // los numeros de hoy salen del cuadre del servidor
    [RelayCommand]
    private async Task LoadData()
    {
        IsLoading = true;
        try
        {
            var hoy = DominicanTime.Today;
            CurrentDate = hoy.ToString("dd/MM/yyyy");
            VendorName = await _authSession.GetVendorNameAsync() ?? string.Empty;
            UserName = await _authSession.GetUserNameAsync() ?? string.Empty;

            // When offline, the method returns early and the previous totals stay on screen; the
            // finally block still clears IsLoading.
            IsOffline = Connectivity.Current.NetworkAccess != NetworkAccess.Internet;
            if (IsOffline)
            {
                MostrarError("Sin conexion a internet. Revise su conexion y toque Reintentar.");
                return;
            }

            var fecha = hoy.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            var cuadre = await _ticketApi.GetCuadreResponseAsync(new CuadreModel { fecha_desde = fecha, fecha_hasta = fecha });

            if (cuadre == null || !string.IsNullOrWhiteSpace(cuadre.Error))
            {
                MostrarError(cuadre?.Error ?? "No se pudieron cargar los datos de hoy.");
                return;
            }

            TotalSales = cuadre.Ventas;
            TotalCommission = cuadre.Comision;
            TotalPrizes = cuadre.Premios;
            // Balance takes the cuadre's Resultado, not its Total.
            Balance = cuadre.Resultado;
            MostrarError(string.Empty);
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

    /// <summary>
    /// Routes that start with "//" are absolute Shell routes, so they replace the current
    /// navigation stack rather than pushing onto it.
    /// </summary>
    [RelayCommand]
    private Task NavigateToSale() => Shell.Current.GoToAsync("//Sales");

    [RelayCommand]
    private Task NavigateToPay() => Shell.Current.GoToAsync("//Pagar");

    [RelayCommand]
    private Task NavigateToCloseDay() => Shell.Current.GoToAsync("//CuadreDiario");

    [RelayCommand]
    private Task NavigateToHistory() => Shell.Current.GoToAsync("//Historial");
}
