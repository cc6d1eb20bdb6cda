/*
 * Loads the vendor's balance totals for a date range from the server into observable properties
 * that the subclasses' screens bind to. A subclass calls CargarCuadreAsync with two dates. The
 * method checks their order, holds IsLoading true around the request, and then either copies the
 * totals and sets HasData or records an error through MostrarError and clears HasData. It returns
 * the response so the caller can read more from it.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using LoteriasApp.Models.Api;
using LoteriasApp.Services.Api;

namespace LoteriasApp.ViewModels;

// El cuadre del vendedor entre dos fechas (Cuadre de Caja y Cierre del Dia)
public abstract partial class CuadreViewModel : CargaViewModel
{
    protected readonly ITicketApiService _ticketApi;
    protected readonly IAuthSessionService _authSession;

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

    protected CuadreViewModel(ITicketApiService ticketApi, IAuthSessionService authSession)
    {
        _ticketApi = ticketApi;
        _authSession = authSession;
    }

    // null si las fechas no sirven o el servidor no lo dio (el error queda en pantalla)
    protected async Task<CuadreResponse?> CargarCuadreAsync(DateTime inicio, DateTime fin)
    {
        // Only the date parts are compared, so two times on the same day pass in either order.
        // This check runs before IsLoading is set, so no spinner shows for it.
        if (fin.Date < inicio.Date)
        {
            MostrarError("La fecha final no puede ser anterior a la inicial.");
            HasData = false;
            return null;
        }

        IsLoading = true;
        try
        {
            // Day and month are zero-padded, so the fifth of March goes to the server as "05/03"
            // followed by the four-digit year.
            var desde = inicio.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            var hasta = fin.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            var cuadre = await _ticketApi.GetCuadreResponseAsync(new CuadreModel { fecha_desde = desde, fecha_hasta = hasta });

            if (cuadre == null || !string.IsNullOrWhiteSpace(cuadre.Error))
            {
                MostrarError(cuadre?.Error ?? "No se pudo cargar el cuadre.");
                HasData = false;
                return null;
            }

            VendorName = await _authSession.GetVendorNameAsync() ?? string.Empty;
            // A one-day range shows a single date; any other range shows "desde - hasta".
            DateRange = desde == hasta ? desde : $"{desde} - {hasta}";
            Ventas = cuadre.Ventas;
            Comision = cuadre.Comision;
            Premios = cuadre.Premios;
            Resultado = cuadre.Resultado;
            Total = cuadre.Total;
            // Passing an empty message also clears HasError, which hides an error left from an
            // earlier attempt.
            MostrarError(string.Empty);
            HasData = true;
            return cuadre;
        }
        catch (Exception ex)
        {
            MostrarError(ApiFailureText.DeExcepcion(ex));
            HasData = false;
            return null;
        }
        finally
        {
            // Runs on every exit, including the early returns inside the try and the catch, so the
            // spinner always stops.
            IsLoading = false;
        }
    }
}
