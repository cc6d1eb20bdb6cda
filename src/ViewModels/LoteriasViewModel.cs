/*
 * Backs the lotteries screen, which has a searchable lottery list, results for a chosen date, and
 * a live view of today's closed draws. Construction starts CargarAsync, which loads the lotteries,
 * filters them, computes ClosedGames and then loads results for ResultsDate. FetchResultsAsync,
 * polled by the page, waits for that load, queries today's results, rebuilds ActiveDrawResults,
 * QuickHotTimes and DrawHistory, and then raises ResultsUpdated. Times come from DominicanTime,
 * and close hours are strings parsed with TryParseHour.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LoteriasApp.Models.Api;
using LoteriasApp.Services.Api;

namespace LoteriasApp.ViewModels
{
    public partial class LoteriasViewModel : CargaViewModel
    {
        private readonly IVendorApiService _vendorApi;
        private readonly ITicketApiService _ticketApi;

        private List<LotteryListDto> _lotteries = new();
        private List<ResultData> _todayResults = new();
        /// <summary>
        /// Holds the latest lottery load so FetchResultsAsync waits for it instead of building
        /// today's view from an empty list; each refresh replaces it.
        /// </summary>
        private Task _carga;

        [ObservableProperty]
        private string _searchText = string.Empty;

        [ObservableProperty]
        private ObservableCollection<LotteryListDto> _filteredLotteries = new();

        [ObservableProperty]
        private DateTime _resultsDate = DominicanTime.Today;

        [ObservableProperty]
        private ObservableCollection<ResultData> _results = new();

        [ObservableProperty]
        private string? _resultsError;

        [ObservableProperty]
        private bool _showResults = true;

        // lo que la pagina dibuja del dia de hoy, se recalcula en cada consulta
        public event Action? ResultsUpdated;
        public List<LotteryListDto> ClosedGames { get; private set; } = new();
        public List<ActiveDrawResult> ActiveDrawResults { get; private set; } = new();
        public List<DrawHistoryGroup> DrawHistory { get; private set; } = new();
        public HashSet<string> QuickHotTimes { get; private set; } = new();

        public LoteriasViewModel(IVendorApiService vendorApi, ITicketApiService ticketApi)
        {
            _vendorApi = vendorApi;
            _ticketApi = ticketApi;
            _carga = LoadDataAsync();
        }

        [RelayCommand]
        private Task LoadDataAsync() => _carga = CargarAsync();

        private async Task CargarAsync()
        {
            IsLoading = true;
            MostrarError(string.Empty);
            try
            {
                _lotteries = await _vendorApi.GetLotteriesDetailsAsync(new VendorModel()) ?? new List<LotteryListDto>();
                AplicarFiltro();
                CheckCloseTimers();
            }
            catch (Exception ex)
            {
                // Only an InvalidOperationException message reaches the user; any other failure
                // shows a generic connection hint.
                MostrarError(ex is InvalidOperationException && !string.IsNullOrWhiteSpace(ex.Message)
                    ? ex.Message
                    : "Verifique su conexion e intente de nuevo.");
            }
            finally
            {
                IsLoading = false;
            }
            // Results are loaded after the finally block, so they are fetched even when the
            // lottery list failed.
            await CargarResultadosAsync();
        }

        partial void OnSearchTextChanged(string value) => AplicarFiltro();

        partial void OnResultsDateChanged(DateTime value) => _ = CargarResultadosAsync();

        private void AplicarFiltro()
        {
            var texto = (SearchText ?? string.Empty).Trim();
            // An empty or blank search shows every lottery; otherwise names match as
            // case-insensitive substrings, and a null name counts as empty.
            FilteredLotteries = new ObservableCollection<LotteryListDto>(_lotteries.Where(l =>
                texto.Length == 0 || (l.Name ?? string.Empty).Contains(texto, StringComparison.OrdinalIgnoreCase)));
        }

        [RelayCommand]
        private void ToggleResults() => ShowResults = !ShowResults;

        private async Task<(List<ResultData> datos, string? error)> ConsultarResultadosAsync(DateTime fecha)
        {
            // The invariant culture fixes the date as two-digit day, two-digit month and
            // four-digit year separated by slashes, whatever the device settings.
            var respuesta = await _ticketApi.GetResultsAsync(new ResultModel { date = fecha.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) });
            if (respuesta == null)
                return (new List<ResultData>(), "No se pudieron cargar los resultados.");
            if (!string.IsNullOrWhiteSpace(respuesta.Error))
                return (new List<ResultData>(), respuesta.Error);
            return (respuesta.Results ?? new List<ResultData>(), null);
        }

        private async Task CargarResultadosAsync()
        {
            var (datos, error) = await ConsultarResultadosAsync(ResultsDate);
            ResultsError = error;
            Results = new ObservableCollection<ResultData>(datos);
        }

        // ==================== HOY (hora dominicana) ====================

        private static TimeSpan? Cierre(LotteryListDto l) =>
            DominicanTime.TryParseHour(l.CloseHourOfDay, out var h) ? h : null;

        // loterias de hoy que ya pasaron su hora de cierre
        public void CheckCloseTimers()
        {
            var ahora = DominicanTime.Now.TimeOfDay;
            // A lottery whose close hour does not parse gets null, and null <= ahora is false, so
            // it never counts as closed; the others are ordered by close time.
            ClosedGames = _lotteries.Where(l => Cierre(l) <= ahora).OrderBy(Cierre).ToList();
        }

        // resultados de hoy; la pagina lo llama al mostrarse y cada rato mientras se ve
        public async Task FetchResultsAsync()
        {
            await _carga;
            var (datos, error) = await ConsultarResultadosAsync(DominicanTime.Today);
            // A failed query keeps the previous good results, so a dropped poll does not blank the
            // screen.
            if (error == null) _todayResults = datos;
            CheckCloseTimers();

            // Each closed lottery is matched to its result by LotteryId; when none has arrived, a
            // new ResultData carrying only the id and name is used.
            ActiveDrawResults = ClosedGames.Select(l => new ActiveDrawResult
            {
                LotteryName = l.Name,
                DisplayTime = DominicanTime.ApplyOffset(l.CloseHourOfDay),
                Result = _todayResults.FirstOrDefault(r => r.LotteryId == l.Id) ?? new ResultData { LotteryId = l.Id, LotteryName = l.Name }
            }).ToList();
            foreach (var a in ActiveDrawResults)
                a.DrawLabel = a.IsPending ? "Esperando resultado" : "Resultado";
            // ClosedGames is ordered by close time, so the first pending entry is the earliest
            // closed draw still waiting, and only that entry gets IsUpNext.
            var siguiente = ActiveDrawResults.FirstOrDefault(a => a.IsPending);
            if (siguiente != null) siguiente.IsUpNext = true;
            // Holds the display times that still have a pending draw, one entry per time even when
            // several lotteries share it.
            QuickHotTimes = ActiveDrawResults.Where(a => a.IsPending).Select(a => a.DisplayTime).ToHashSet();

            var ahora = DominicanTime.Now.TimeOfDay;
            // Groups today's results by lottery name and numbers each group's entries from zero in
            // the order received; CurrentPreps lists the same-named lotteries whose close hour is
            // still ahead.
            DrawHistory = _todayResults.GroupBy(r => r.LotteryName).Select(g => new DrawHistoryGroup
            {
                LotteryName = g.Key,
                Results = g.Select((r, i) => new DrawHistoryItem
                {
                    Position = i,
                    CloseDraw = new CloseDraw { DrawName = $"Cierre {DominicanTime.ApplyOffset(r.CloseHour)}" },
                    Result = r
                }).ToList(),
                CurrentPreps = _lotteries.Where(l => l.Name == g.Key && Cierre(l) > ahora)
                    .Select(l => new PrepInfo { PrepTime = l.CloseHourOfDay }).ToList()
            }).ToList();

            ResultsUpdated?.Invoke();
        }

        // resultados ya salidos de las loterias que cierran a la misma hora
        public List<ActiveDrawResult> GetSlotNumbers(string displayTime) =>
            ActiveDrawResults.Where(a => a.DisplayTime == displayTime && !a.IsPending).ToList();

        public string? NextPrepLineForGame(List<PrepInfo> preps)
        {
            // Parses each prep time, drops unparsable and already-past ones, and takes the
            // earliest; Min over nullable values gives null for an empty sequence, so having no
            // upcoming close yields null.
            var proxima = preps
                .Select(p => DominicanTime.TryParseHour(p.PrepTime, out var h) ? h : (TimeSpan?)null)
                .Where(h => h > DominicanTime.Now.TimeOfDay)
                .Min();
            // TimeSpan.ToString gives hh:mm:ss, for example 14:30:00, which is then passed through
            // ApplyOffset.
            return proxima == null ? null : $"Próximo cierre: {DominicanTime.ApplyOffset(proxima.Value.ToString())}";
        }
    }

    public class ActiveDrawResult
    {
        public string LotteryName { get; set; } = string.Empty;
        public string DrawLabel { get; set; } = string.Empty;
        public string DisplayTime { get; set; } = string.Empty;
        public bool IsUpNext { get; set; }
        public ResultData Result { get; set; } = new();
        /// <summary>
        /// A result with no draws counts as pending; FetchResultsAsync relies on this for labels,
        /// IsUpNext and QuickHotTimes.
        /// </summary>
        public bool IsPending => Result.Draws.Count == 0;
    }

    public class CloseDraw
    {
        public string DrawName { get; set; } = string.Empty;
    }

    public class PrepInfo
    {
        public string PrepTime { get; set; } = string.Empty;
    }

    public class DrawHistoryItem
    {
        public int Position { get; set; }
        public CloseDraw CloseDraw { get; set; } = new();
        public ResultData Result { get; set; } = new();
    }

    public class DrawHistoryGroup
    {
        public string LotteryName { get; set; } = string.Empty;
        public bool IsCollapsed { get; set; }
        public List<DrawHistoryItem> Results { get; set; } = new();
        public List<PrepInfo>? CurrentPreps { get; set; }
    }
}
