/*
 * Loads the seller's sold numbers, restricted numbers and cash movements for today in one request,
 * and lets the screen switch among these three lists. Cargar replaces the three collections and
 * rebuilds the summary line. The Ver commands set one visibility flag and clear the other two, and
 * the page binds each list to its flag.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LoteriasApp.Helpers;
using LoteriasApp.Models.Api;
using LoteriasApp.Services.Api;

namespace LoteriasApp.ViewModels;

public partial class MisNumerosViewModel : CargaViewModel
{
    private readonly ITicketApiService _ticketApi;
    /// <summary>
    /// Setting IsLoading makes the bound RefreshView invoke Cargar again. This flag makes that
    /// nested call return at once instead of sending a second request.
    /// </summary>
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

    public MisNumerosViewModel(ITicketApiService ticketApi)
    {
        _ticketApi = ticketApi;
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
            var hoy = DominicanTime.Today.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            var respuesta = await _ticketApi.GetSellerNumbersAsync(new CuadreModel { fecha_desde = hoy, fecha_hasta = hoy });

            if (respuesta == null || !string.IsNullOrWhiteSpace(respuesta.Error))
            {
                MostrarError(respuesta?.Error ?? "No se pudieron cargar los numeros.");
                return;
            }

            // New collections replace the old ones, which raises property changes so the bound
            // lists rebind. On an error path the previous lists stay as they were.
            Vendidos = new ObservableCollection<NumeroVendido>(respuesta.Vendidos);
            Restringidos = new ObservableCollection<NumeroRestringido>(respuesta.Restringidos);
            Retiros = new ObservableCollection<MovimientoDeCaja>(respuesta.Retiros);
            // For example, three numbers sold for 50, 25 and 25 give "3 numeros vendidos hoy · "
            // followed by Moneda.Fmt of 100.
            ResumenVendidos = $"{Vendidos.Count} numeros vendidos hoy · {Moneda.Fmt(Vendidos.Sum(n => n.monto))}";
            MostrarError(string.Empty);
        }
        catch (Exception ex)
        {
            MostrarError(ApiFailureText.DeExcepcion(ex));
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

    /// <summary>
    /// Every parameter defaults to false, so each command passes a single true. For example,
    /// VerRetiros sets VeRetiros true and the other two false.
    /// </summary>
    private void Ver(bool vendidos = false, bool restringidos = false, bool retiros = false)
    {
        VeVendidos = vendidos;
        VeRestringidos = restringidos;
        VeRetiros = retiros;
    }
}
