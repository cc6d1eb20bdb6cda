using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LoteriasApp.Helpers;
using LoteriasApp.Models.Api;
using LoteriasApp.Services.Api;

namespace LoteriasApp.ViewModels;

public partial class MisNumerosViewModel : ObservableObject
{
    private readonly ITicketApiService _ticketApi;
    private readonly IAuthSessionService _authSession;
    private bool _cargando;

    [ObservableProperty]
    private bool _veVendidos = true;

    [ObservableProperty]
    private bool _veRestringidos;

    [ObservableProperty]
    private bool _veRetiros;

    [ObservableProperty]
    private ObservableCollection<NumeroVendido> _vendidos = new();

    [ObservableProperty]
    private ObservableCollection<NumeroRestringido> _restringidos = new();

    [ObservableProperty]
    private ObservableCollection<MovimientoDeCaja> _retiros = new();

    [ObservableProperty]
    private string _resumenVendidos = string.Empty;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _hasError;

    [ObservableProperty]
    private string _errorMessage = string.Empty;

    public MisNumerosViewModel(ITicketApiService ticketApi, IAuthSessionService authSession)
    {
        _ticketApi = ticketApi;
        _authSession = authSession;
    }

    // los numeros de hoy; la RefreshView tambien la llama al poner IsLoading
    [RelayCommand]
    private async Task Cargar()
    {
        if (_cargando) return;
        _cargando = true;
        IsLoading = true;
        try
        {
            var hoy = DateTime.Today.ToString("dd/MM/yyyy");
            var respuesta = await _ticketApi.GetSellerNumbersAsync(new CuadreModel
            {
                UserId = await _authSession.GetUserIdAsync(),
                OwnerId = await _authSession.GetOwnerIdAsync(),
                fecha_desde = hoy,
                fecha_hasta = hoy
            });

            if (respuesta == null || !string.IsNullOrWhiteSpace(respuesta.Error))
            {
                ErrorMessage = respuesta?.Error ?? "No se pudieron cargar los numeros.";
                HasError = true;
                return;
            }

            Vendidos = new ObservableCollection<NumeroVendido>(respuesta.Vendidos);
            Restringidos = new ObservableCollection<NumeroRestringido>(respuesta.Restringidos);
            Retiros = new ObservableCollection<MovimientoDeCaja>(respuesta.Retiros);
            ResumenVendidos = $"{Vendidos.Count} numeros vendidos hoy · {Moneda.Fmt(Vendidos.Sum(n => n.monto))}";
            ErrorMessage = string.Empty;
            HasError = false;
        }
        catch (Exception ex)
        {
            ErrorMessage = ApiFailureText.DeExcepcion(ex);
            HasError = true;
        }
        finally
        {
            _cargando = false;
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void VerVendidos() => Ver(vendidos: true);

    [RelayCommand]
    private void VerRestringidos() => Ver(restringidos: true);

    [RelayCommand]
    private void VerRetiros() => Ver(retiros: true);

    private void Ver(bool vendidos = false, bool restringidos = false, bool retiros = false)
    {
        VeVendidos = vendidos;
        VeRestringidos = restringidos;
        VeRetiros = retiros;
    }
}
