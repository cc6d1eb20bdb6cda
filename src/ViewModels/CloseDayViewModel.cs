/*
 * Shows the day-close summary for a date range that starts from the server's open period. The
 * constructor starts IniciarAsync without awaiting it; that method fetches the period, moves both
 * range dates to it, and then runs LoadSummary. LoadSummary reloads the per-lottery rows through
 * the base class loader and keeps the old rows when the loader returns null.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LoteriasApp.Services.Api;

namespace LoteriasApp.ViewModels;

public partial class CloseDayViewModel : CuadreViewModel
{
    [ObservableProperty]
    private DateTime _rangeStartDate = DominicanTime.Today;

    [ObservableProperty]
    private DateTime _rangeEndDate = DominicanTime.Today;

    [ObservableProperty]
    private ObservableCollection<CuadreDetailView> _details = new();

    public CloseDayViewModel(ITicketApiService ticketApi, IAuthSessionService authSession) : base(ticketApi, authSession)
    {
        _ = IniciarAsync();
    }

    // el rango empieza en el periodo abierto (del ultimo cierre a hoy); sin periodo, hoy
    private async Task IniciarAsync()
    {
        // IsLoading is raised before the period request, so the screen shows loading during both
        // calls.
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
        if (await CargarCuadreAsync(RangeStartDate, RangeEndDate) is { } cuadre)
            Details = new ObservableCollection<CuadreDetailView>(cuadre.Detalles);
    }
}
