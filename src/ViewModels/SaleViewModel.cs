/*
 * Drives the point-of-sale screen where a vendor picks lotteries, keys in numbers and amounts on
 * an on-page keypad, builds a list of plays, and saves it as a ticket that can be printed or
 * shared. Lotteries load from the vendor API at construction, and each keystroke re-detects the
 * possible game modes for the typed number. AddSaleItem and CopiarTicket validate plays through
 * the API before filling CurrentSaleItems, and TotalSale is recomputed after every change to that
 * list. SaveTicketAsync sends the sale, prints or shares the returned ticket, then schedules an
 * automatic reset of the screen after a few seconds. Any new input cancels that pending reset so
 * it can't wipe fresh work.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LoteriasApp.Helpers;
using LoteriasApp.Models;
using LoteriasApp.Models.Api;
using LoteriasApp.Models.Views;
using LoteriasApp.Services;
using LoteriasApp.Services.Api;

namespace LoteriasApp.ViewModels
{
    public partial class SaleViewModel : ObservableObject
    {
        private readonly IVendorApiService _vendorApi;
        private readonly IAuthSessionService _authSession;
        private readonly IPrinterService _printerService;
        private readonly IPdfService _pdfService;
        private readonly IMessageService _messageService;
        private readonly ITicketApiService _ticketApi;
        private readonly ITicketEscPos _ticketEscPos;

        /// <summary>
        /// Together with IsLoading, drives PuedeVenderEImprimir, so both are marked to re-notify it
        /// when they change.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(PuedeVenderEImprimir))]
        private bool _isPrinterConfigured;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(PuedeVenderEImprimir))]
        private bool _isLoading;

        /// <summary>
        /// Numeric value of the amount box; kept in step with MontoTexto in both directions by
        /// OnAmountChanged and OnMontoTextoChanged.
        /// </summary>
        [ObservableProperty]
        private decimal _amount;

        [ObservableProperty]
        private decimal _totalSale;

        [ObservableProperty]
        private bool _showLotteryPicker;

        // El cajon activo: "Numero" o "Monto".
        public const string CampoNumero = "Numero";
        public const string CampoMonto = "Monto";

        [ObservableProperty]
        private bool _hasTicketResult;

        [ObservableProperty]
        private TicketReturn? _lastTicketResult;

        [ObservableProperty]
        private bool _mostrarCopiarTicket;

        /// <summary>
        /// Token source of the pending automatic screen reset started by ProgramarLimpieza; null
        /// when none is pending, and cancelled by any new vendor input.
        /// </summary>
        private CancellationTokenSource? _limpiezaAutomatica;
        /// <summary>
        /// Seconds the saved-ticket result stays on screen before DejarPantallaLista runs on its
        /// own.
        /// </summary>
        private const int SegundosDelAviso = 8;

        /// <summary>
        /// Characters per printed line; TicketRow pads and cuts each row to exactly this width, and
        /// the separator lines use it too.
        /// </summary>
        internal const int TicketWidth = 32;

        // en vez de un textbox con teclado del celular hay un cajon chiquito y un teclado
        // de numeros en la pagina. tocar una tecla mete el caracter en el cajon activo.
        public bool PuedeVenderEImprimir => IsPrinterConfigured && !IsLoading;

        /// <summary>
        /// Computed from CampoActivo, so OnCampoActivoChanged raises change notices for both of
        /// these by hand.
        /// </summary>
        public bool EscribiendoNumero => CampoActivo == CampoNumero;
        public bool EscribiendoMonto => CampoActivo == CampoMonto;

        // loterias que salieron de la API, se reciben completas para poder guardar sus jugadas restringidas
        private List<LotteryListDto> _allLotteries = new();

        [ObservableProperty]
        private ObservableCollection<SelectableLottery> _availableLotteries = new();

        [ObservableProperty]
        private string _selectedLotteriesText = string.Empty;

        [ObservableProperty]
        private string _numberPlayed = string.Empty;

        [ObservableProperty]
        private ObservableCollection<SaleItemView> _currentSaleItems = new();

        [ObservableProperty]
        private string _detectedMode = string.Empty;

        [ObservableProperty]
        private string _campoActivo = CampoNumero;

        [ObservableProperty]
        private string _montoTexto = string.Empty;

        [ObservableProperty]
        private string _ticketACopiar = string.Empty;

        [ObservableProperty]
        private string _avisoCopia = string.Empty;

        /// <summary>
        /// Both loads start without being awaited, so the view model is usable at once and the
        /// lottery list fills in later; each load catches its own errors.
        /// </summary>
        public SaleViewModel(
            IVendorApiService vendorApi,
            IAuthSessionService authSession,
            IPrinterService printerService,
            IMessageService messageService,
            IPdfService pdfService,
            ITicketApiService ticketApi,
            ITicketEscPos ticketEscPos)
        {
            _ticketEscPos = ticketEscPos;
            _vendorApi = vendorApi;
            _authSession = authSession;
            _printerService = printerService;
            _messageService = messageService;
            _pdfService = pdfService;
            _ticketApi = ticketApi;

            _ = LoadLotteriesAsync();
            _ = CheckPrinterConfiguredAsync();
        }

        /// <summary>
        /// Builds the vendor model from the session, then turns every lottery DTO into an
        /// unselected SelectableLottery, swapping the whole collection in one assignment so the
        /// bound list refreshes once.
        /// </summary>
        private async Task LoadLotteriesAsync()
        {
            IsLoading = true;

            try
            {
                // Cargar loterías disponibles
                var ownerId = await _authSession.GetOwnerIdAsync();
                var userName = await _authSession.GetUserNameAsync();

                var vendorModel = new VendorModel
                {
                    OwnerId = ownerId,
                    Name = userName ?? string.Empty
                };

                _allLotteries = await _vendorApi.GetLotteriesDetailsAsync(vendorModel);

                var selectable = _allLotteries.Select(l => new SelectableLottery
                {
                    Id = l.Id,
                    Name = l.Name,
                    Abbreviation = l.Abr,
                    Code = l.Code,
                    ColorHex = l.ColorInHex,
                    CloseHour = l.CloseHourOfDay,
                    FromId = l.FromId,
                    Jugadas = l.Jugadas ?? new List<JugadaDelTipo>(),
                    IsSelected = false
                }).ToList();

                AvailableLotteries = new ObservableCollection<SelectableLottery>(selectable);
            }
            catch (Exception ex)
            {
                // An InvalidOperationException with a message is shown as is; anything else gets
                // the generic connection message.
                var mensaje = ex is InvalidOperationException && !string.IsNullOrWhiteSpace(ex.Message)
                    ? ex.Message
                    : "No se pudieron cargar las loterias. Verifique su conexion.";
                await _messageService.ShowAlertAsync("Loterias", mensaje, "OK");
            }
            finally
            {
                IsLoading = false;
            }
        }

        [RelayCommand]
        private void ToggleLotteryPicker()
        {
            ShowLotteryPicker = !ShowLotteryPicker;
        }

        /// <summary>
        /// Flips one lottery and refreshes the abbreviation strip and the detected mode, cancelling
        /// the pending auto reset so a new selection isn't wiped.
        /// </summary>
        [RelayCommand]
        private void ToggleLottery(SelectableLottery lottery)
        {
            if (lottery == null) return;

            _limpiezaAutomatica?.Cancel();
            lottery.IsSelected = !lottery.IsSelected;
            UpdateSelectedLotteriesText();
            UpdateDetectedMode();
        }

        [RelayCommand]
        private void SelectAllLotteries()
        {
            _limpiezaAutomatica?.Cancel();
            foreach (var lottery in AvailableLotteries)
            {
                lottery.IsSelected = true;
            }
            UpdateSelectedLotteriesText();
            UpdateDetectedMode();
        }

        [RelayCommand]
        private void ClearAllLotteries()
        {
            foreach (var lottery in AvailableLotteries)
            {
                lottery.IsSelected = false;
            }
            UpdateSelectedLotteriesText();
            DetectedMode = string.Empty;
        }

        private void UpdateSelectedLotteriesText()
        {
            // The abbreviation strip doubles as the has-a-selection check in UpdateDetectedMode.
            var selected = AvailableLotteries.Where(l => l.IsSelected).Select(l => l.Abbreviation);
            SelectedLotteriesText = string.Join(" ", selected);
        }

        private IEnumerable<int> GetSelectedFromIds()
        {
            // Not deduplicated: two selected lotteries sharing an origin yield that FromId twice.
            return AvailableLotteries.Where(l => l.IsSelected).Select(l => l.FromId);
        }

        private List<Mode> ModosDisponibles(string numeroLimpio)
        {
            // cuando TODAS las loterias que eligio traen sus jugadas, los modos salen de esas
            // jugadas; si no, de las loterias de origen.
            var marcadas = AvailableLotteries.Where(l => l.IsSelected).ToList();
            // One selected lottery with an empty play list is enough to send the whole selection
            // down the FromId path.
            if (marcadas.Any() && marcadas.All(l => l.Jugadas != null && l.Jugadas.Count > 0))
            {
                return _vendorApi.LotteryModes(numeroLimpio, marcadas.Select(l => l.Jugadas));
            }

            return _vendorApi.LotteryModes(numeroLimpio, GetSelectedFromIds());
        }

        /// <summary>
        /// Needs both a number and a selection; otherwise the mode text is blanked. Dashes and
        /// spaces are stripped before the lookup, and several matches are joined, for example
        /// "Quiniela / Pale".
        /// </summary>
        private void UpdateDetectedMode()
        {
            if (string.IsNullOrWhiteSpace(NumberPlayed) || string.IsNullOrWhiteSpace(SelectedLotteriesText))
            {
                DetectedMode = string.Empty;
                return;
            }

            string cleaned = NumberPlayed.Replace("-", "").Replace(" ", "");
            var modes = ModosDisponibles(cleaned);

            DetectedMode = modes.Count > 0 ? string.Join(" / ", modes.Select(m => m.Name)) : "Modo no detectado";
        }

        [RelayCommand]
        private void EnfocarCampo(string campo)
        {
            if (campo == CampoNumero || campo == CampoMonto)
                CampoActivo = campo;
        }

        [RelayCommand]
        private void Tecla(string tecla)
        {
            if (string.IsNullOrEmpty(tecla)) return;

            if (EscribiendoMonto)
            {
                if (tecla == ".")
                {
                    if (MontoTexto.Contains('.')) return;
                    MontoTexto = string.IsNullOrEmpty(MontoTexto) ? "0." : MontoTexto + ".";
                    return;
                }

                // montos enteros o hasta dos decimales, de nueve caracteres como mucho
                int punto = MontoTexto.IndexOf('.');
                // The check counts characters from the dot onward, so Length - punto of 3 means
                // two decimals are already present.
                if (punto >= 0 && MontoTexto.Length - punto > 2) return;
                if (MontoTexto.Length >= 9) return;
                MontoTexto += tecla;
                return;
            }

            // el numero va solo de cero a nueve: con punto no hay reglas de posicion y el sistema truena
            if (tecla == ".") return;
            // The six-digit cap counts only digits, ignoring dashes and spaces that may be in
            // NumberPlayed.
            string soloNumero = (NumberPlayed ?? string.Empty).Replace("-", string.Empty).Replace(" ", string.Empty);
            if (soloNumero.Length >= 6) return;
            NumberPlayed = (NumberPlayed ?? string.Empty) + tecla;
        }

        [RelayCommand]
        private void Borrar()
        {
            if (EscribiendoMonto)
            {
                if (!string.IsNullOrEmpty(MontoTexto))
                    MontoTexto = MontoTexto.Substring(0, MontoTexto.Length - 1);
                return;
            }

            if (!string.IsNullOrEmpty(NumberPlayed))
                NumberPlayed = NumberPlayed.Substring(0, NumberPlayed.Length - 1);
        }

        [RelayCommand]
        private void LimpiarJugada()
        {
            NumberPlayed = string.Empty;
            MontoTexto = string.Empty;
            Amount = 0;
            CampoActivo = CampoNumero;
        }

        [RelayCommand]
        private void ToggleCopiarTicket()
        {
            MostrarCopiarTicket = !MostrarCopiarTicket;
            if (!MostrarCopiarTicket)
            {
                TicketACopiar = string.Empty;
                AvisoCopia = string.Empty;
            }
        }

        [RelayCommand]
        private async Task CopiarTicket()
        {
            var codigo = (TicketACopiar ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(codigo))
            {
                await _messageService.ShowToastAsync("Escriba el codigo del ticket a copiar");
                return;
            }

            // Plays are matched against AvailableLotteries by Id, so copying before the list loads
            // would skip every play.
            if (AvailableLotteries.Count == 0)
            {
                await _messageService.ShowAlertAsync(
                    "Copiar ticket",
                    "Todavia no se cargaron las loterias. Espere a que carguen e intente de nuevo.",
                    "OK");
                return;
            }

            if (CurrentSaleItems.Count > 0)
            {
                var reemplazar = await _messageService.ShowConfirmationAsync(
                    "Copiar ticket",
                    "La venta actual ya tiene jugadas y se van a reemplazar por las del ticket copiado.",
                    "Reemplazar",
                    "Cancelar");

                if (!reemplazar) return;
            }

            IsLoading = true;
            try
            {
                // Status 0 and an empty date are sent with the ticket code; the lookup is filtered
                // to this user through UserFilter.
                var userId = await _authSession.GetUserIdAsync();
                var ownerId = await _authSession.GetOwnerIdAsync();

                var respuesta = await _ticketApi.GetTicketDetailsAsync(new TicketQueryModel
                {
                    UserRequestId = userId,
                    OwnerId = ownerId,
                    date = string.Empty,
                    Ticket = codigo,
                    UserFilter = userId,
                    Status = 0
                });

                if (!string.IsNullOrWhiteSpace(respuesta?.Error))
                {
                    await _messageService.ShowAlertAsync("Copiar ticket", respuesta.Error!, "OK");
                    return;
                }

                // Only the first sale in the response is copied.
                var venta = respuesta?.Sales?.FirstOrDefault();
                if (venta == null)
                {
                    await _messageService.ShowAlertAsync(
                        "Copiar ticket",
                        $"No se encontro el ticket {codigo} en esta banca. Verifique el codigo.",
                        "OK");
                    return;
                }

                // The ownership check runs only when both the ticket creator and the session user
                // are known, and compares them case-insensitively.
                if (!string.IsNullOrEmpty(venta.CreatedBy) &&
                    !string.IsNullOrEmpty(userId) &&
                    !string.Equals(venta.CreatedBy, userId, StringComparison.OrdinalIgnoreCase))
                {
                    await _messageService.ShowAlertAsync(
                        "Copiar ticket",
                        $"El ticket {codigo} es de otro vendedor. Solo puede copiar sus propios tickets.",
                        "OK");
                    return;
                }

                var jugadas = venta.LotterySaleItems ?? new List<LotterySaleItemData>();
                if (jugadas.Count == 0)
                {
                    await _messageService.ShowAlertAsync("Copiar ticket", $"El ticket {codigo} no tiene jugadas para copiar.", "OK");
                    return;
                }

                var allModes = _vendorApi.GetAllLotteryModes();
                var copiadas = new List<SaleItemView>();
                var avisos = new List<string>();

                foreach (var jugada in jugadas)
                {
                    // A play whose lottery is no longer offered to this vendor is reported as
                    // closed and skipped.
                    var lottery = AvailableLotteries.FirstOrDefault(l => l.Id == jugada.LotteryLocalId);
                    if (lottery == null)
                    {
                        avisos.Add($"{NombreLoteriaDeJugada(jugada)} {jugada.PlayedNumbers}: la loteria ya cerro");
                        continue;
                    }

                    // un numero restringido o repetido no se puede cobrar otra vez. se valida igual que manualmente
                    var validacion = await _vendorApi.ValidateNumberAddAsync(new LotterySaleItem
                    {
                        LotteryLocalId = jugada.LotteryLocalId,
                        LotteryModeId = jugada.LotteryModeId,
                        PlayedNumbers = jugada.PlayedNumbers,
                        PlayedAmount = jugada.PlayedAmount
                    });

                    // A transport or server error stops the copy outright, unlike a plain
                    // rejection, which only skips that play.
                    if (!string.IsNullOrWhiteSpace(validacion?.Error))
                    {
                        await _messageService.ShowAlertAsync("Copiar ticket", validacion.Error!, "OK");
                        return;
                    }

                    if (!validacion!.success)
                    {
                        avisos.Add($"{lottery.Abbreviation} {jugada.PlayedNumbers}: {validacion.msg ?? "numero restringido"}");
                        continue;
                    }

                    // The mode name comes from the play itself first, then from the full mode
                    // catalog, then empty.
                    var ticketMode = allModes.FirstOrDefault(m => m.ModeId == jugada.LotteryModeId);
                    var numeroLimpio = (jugada.PlayedNumbers ?? string.Empty).Replace("-", "").Replace(" ", "");

                    copiadas.Add(new SaleItemView
                    {
                        LotteryId = lottery.Id,
                        LotteryAbbreviation = lottery.Abbreviation,
                        LotteryColor = lottery.ColorHex,
                        NumberPlayed = FormatNumberByMode(numeroLimpio, jugada.LotteryModeId),
                        RawNumber = numeroLimpio,
                        Amount = jugada.PlayedAmount,
                        ModeId = jugada.LotteryModeId,
                        ModeName = jugada.LotteryMode?.Name ?? ticketMode?.Name ?? string.Empty
                    });
                }

                // Every play was skipped: the notice lists why and the current sale stays as it
                // was.
                if (copiadas.Count == 0)
                {
                    AvisoCopia = "No se copio ninguna jugada:" + Environment.NewLine + string.Join(Environment.NewLine, avisos);
                    await _messageService.ShowAlertAsync("Copiar ticket", AvisoCopia, "OK");
                    return;
                }

                // Replacement happens only here, after validation. For example, three plays with
                // one restricted leave two in the sale and a notice saying one was left out.
                _limpiezaAutomatica?.Cancel();
                CurrentSaleItems.Clear();
                foreach (var item in copiadas) CurrentSaleItems.Add(item);
                CalculateTotalSale();

                if (avisos.Count > 0)
                {
                    AvisoCopia = $"Se copiaron {copiadas.Count} jugadas. Quedaron fuera {avisos.Count}:" + Environment.NewLine + string.Join(Environment.NewLine, avisos);
                    await _messageService.ShowAlertAsync("Copiar ticket", AvisoCopia, "OK");
                }
                else
                {
                    // A full copy closes the panel and clears the code; a partial copy keeps it
                    // open so the notice stays visible.
                    AvisoCopia = string.Empty;
                    TicketACopiar = string.Empty;
                    MostrarCopiarTicket = false;
                    await ShowEphemeralMessage($"Se copiaron {copiadas.Count} jugadas del ticket {codigo}");
                }
            }
            catch (Exception ex)
            {
                await _messageService.ShowAlertAsync("Copiar ticket", ex.Message, "OK");
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Falls back from the play's lottery abbreviation to its name, then to the plain lottery
        /// field, then to a fixed label.
        /// </summary>
        private static string NombreLoteriaDeJugada(LotterySaleItemData jugada)
        {
            if (!string.IsNullOrWhiteSpace(jugada.LotteryLocal?.Abr)) return jugada.LotteryLocal.Abr;
            if (!string.IsNullOrWhiteSpace(jugada.LotteryLocal?.Name)) return jugada.LotteryLocal.Name;
            if (!string.IsNullOrWhiteSpace(jugada.Loteria)) return jugada.Loteria;
            return "Loteria";
        }

        [RelayCommand]
        private async Task AddSaleItem()
        {
            try
            {
                var selectedLotteries = AvailableLotteries.Where(l => l.IsSelected).ToList();

                if (selectedLotteries.Count == 0)
                {
                    await _messageService.ShowToastAsync("Debe seleccionar al menos una loteria");
                    return;
                }

                if (string.IsNullOrWhiteSpace(NumberPlayed))
                {
                    await _messageService.ShowToastAsync("Debe ingresar el numero a jugar");
                    return;
                }

                if (Amount <= 0)
                {
                    await _messageService.ShowToastAsync("El monto debe ser mayor que cero");
                    return;
                }

                string cleaned = NumberPlayed.Replace("-", "").Replace(" ", "");

                var modes = ModosDisponibles(cleaned);

                if (modes.Count == 0)
                {
                    await _messageService.ShowToastAsync("No se pudo determinar el modo de juego para este numero");
                    return;
                }

                // con varios modos posibles, el vendedor elige la modalidad
                var mode = modes[0];
                if (modes.Count > 1)
                {
                    // An empty or null choice from the sheet ends the command without adding
                    // anything.
                    var elegido = await _messageService.ShowActionSheetAsync("Modalidad", "Cancelar", modes.Select(m => m.Name).ToArray());
                    if (string.IsNullOrEmpty(elegido)) return;
                    mode = modes.First(m => m.Name == elegido);
                }

                // Set only after the dialogs so the busy state doesn't cover the mode choice.
                IsLoading = true;

                // numeros no permitidos se filtran por loteria
                foreach (var lottery in selectedLotteries)
                {
                    var validacion = await _vendorApi.ValidateNumberAddAsync(new LotterySaleItem
                    {
                        LotteryLocalId = lottery.Id,
                        LotteryModeId = mode.ModeId,
                        PlayedNumbers = cleaned,
                        PlayedAmount = Amount
                    });

                    if (!validacion.success)
                    {
                        await _messageService.ShowAlertAsync("Jugada no agregada", $"{lottery.Abbreviation}: {validacion.msg ?? "Numero restringido"}", "OK");
                        return;
                    }
                }

                // Formatted once for display; RawNumber keeps the undashed digits that are sent to
                // the API.
                var formatted = FormatNumberByMode(cleaned, mode.ModeId);

                foreach (var lottery in selectedLotteries)
                {
                    var saleItem = new SaleItemView
                    {
                        LotteryId = lottery.Id,
                        LotteryAbbreviation = lottery.Abbreviation,
                        LotteryColor = lottery.ColorHex,
                        NumberPlayed = formatted,
                        RawNumber = cleaned,
                        Amount = Amount,
                        ModeId = mode.ModeId,
                        ModeName = mode.Name
                    };
                    CurrentSaleItems.Add(saleItem);
                }

                CalculateTotalSale();

                // limpiar para agregar otra
                NumberPlayed = string.Empty;
                Amount = 0;
                CampoActivo = CampoNumero;

                await ShowEphemeralMessage($"Jugada agregada ({selectedLotteries.Count} loterias)");
            }
            catch (Exception ex)
            {
                await _messageService.ShowAlertAsync("Error", ex.Message, "OK");
            }
            finally
            {
                IsLoading = false;
            }
        }

        [RelayCommand]
        private void RemoveItem(SaleItemView saleItem)
        {
            if (saleItem == null) return;
            CurrentSaleItems.Remove(saleItem);
            CalculateTotalSale();
        }

        [RelayCommand]
        private async Task SaveAndPrint()
        {
            await SaveTicketAsync(true, false);
        }

        [RelayCommand]
        private async Task SaveAndShare()
        {
            await SaveTicketAsync(false, true);
        }

        [RelayCommand]
        private void DismissTicketResult()
        {
            DejarPantallaLista();
        }

        // deja la pantalla de venta en blanco para la venta que sigue. se llama a mano al
        // cerrar el aviso del ticket y tambien solo, ocho segundos despues de guardar, para
        // que el vendedor no tenga que ir a cerrar el aviso cada vez.
        private void DejarPantallaLista()
        {
            _limpiezaAutomatica?.Cancel();
            _limpiezaAutomatica = null;

            HasTicketResult = false;
            LastTicketResult = null;

            CurrentSaleItems.Clear();
            CalculateTotalSale();

            foreach (var lottery in AvailableLotteries)
            {
                lottery.IsSelected = false;
            }
            UpdateSelectedLotteriesText();
            ShowLotteryPicker = false;

            NumberPlayed = string.Empty;
            MontoTexto = string.Empty;
            Amount = 0;
            DetectedMode = string.Empty;
            CampoActivo = CampoNumero;
            MostrarCopiarTicket = false;
            TicketACopiar = string.Empty;
            AvisoCopia = string.Empty;
        }

        private void ProgramarLimpieza()
        {
            _limpiezaAutomatica?.Cancel();
            var cts = new CancellationTokenSource();
            _limpiezaAutomatica = cts;

            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(SegundosDelAviso), cts.Token);
                    if (cts.IsCancellationRequested) return;
                    MainThread.BeginInvokeOnMainThread(DejarPantallaLista);
                }
                catch (TaskCanceledException)
                {
                }
            });
        }

        [RelayCommand]
        private void GenerateRandomPlay()
        {
            if (!AvailableLotteries.Any(l => l.IsSelected)) return;

            var random = new Random();
            NumberPlayed = random.Next(0, 100).ToString("D2");
        }

        /// <summary>
        /// The sale is saved first. Printing and sharing each catch their own errors, so a printer
        /// or share failure never turns a saved ticket into an error. If the save is refused, the
        /// items stay in place so the vendor can retry.
        /// </summary>
        private async Task SaveTicketAsync(bool print, bool share)
        {
            if (CurrentSaleItems.Count == 0)
            {
                await ShowEphemeralMessage("No hay jugadas para guardar.");
                return;
            }

            IsLoading = true;

            try
            {
                var userId = await _authSession.GetUserIdAsync();
                var ownerId = await _authSession.GetOwnerIdAsync();

                var commission = await _authSession.GetCommissionAsync();
                var commissionSupervisor = await _authSession.GetCommissionSupervisorAsync();

                // Each item sends its RawNumber, not the dashed display form, along with the
                // commissions read from the session.
                var saleRequest = new LotterySales
                {
                    UserId = userId,
                    OwnerId = ownerId,
                    TotalAmount = TotalSale,
                    Comission = commission,
                    ComissionSupervisor = commissionSupervisor,
                    LotterySaleItems = CurrentSaleItems.Select(item => new LotterySaleItem
                    {
                        LotteryModeId = item.ModeId,
                        LotteryLocalId = item.LotteryId,
                        PlayedNumbers = item.RawNumber,
                        PlayedAmount = item.Amount
                    }).ToList()
                };

                var response = await _vendorApi.SaveLotterySaleAsync(saleRequest);

                if (!response.status)
                {
                    await _messageService.ShowAlertAsync("Error", response.msg ?? "No se pudo guardar la venta", "OK");
                    return;
                }

                LastTicketResult = response.ticketReturn;
                HasTicketResult = true;

                await ShowEphemeralMessage("Ticket guardado: " + response.ticketReturn?.Ticket);

                if (print && response.ticketReturn != null)
                    await PrintTicketAsync(response.ticketReturn);

                if (share && response.ticketReturn != null)
                    await ShareTicketAsync(response.ticketReturn);

                // The sale list is cleared right away; the rest of the screen, including the
                // result and the selection, is reset later by the scheduled cleanup.
                CurrentSaleItems.Clear();
                CalculateTotalSale();

                // el resultado del ticket queda visible ocho segundos y se cierra solo, para la
                // venta que sigue. el vendedor igual puede cerrarlo antes con el botoncito
                ProgramarLimpieza();
            }
            catch (Exception ex)
            {
                await _messageService.ShowAlertAsync("Error", "Error al guardar: " + ex.Message, "OK");
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Does nothing unless CheckPrinterConfiguredAsync found the saved printer among the
        /// available ones. The text is built first, then the saved settings supply the printer name
        /// and address and the optional logo for the ESC/POS bytes.
        /// </summary>
        private async Task PrintTicketAsync(TicketReturn ticket)
        {
            if (!IsPrinterConfigured) return;

            try
            {
                var ticketText = BuildTicketText(ticket);

                var settings = await DatabaseService.GetConnection()
                    .Table<Settings>()
                    .FirstOrDefaultAsync();

                if (settings == null || string.IsNullOrEmpty(settings.PrinterName))
                {
                    await _messageService.ShowAlertAsync(
                        "Imprimir",
                        "El ticket " + ticket.Ticket + " se guardo bien, pero no hay impresora elegida. Vaya a Configuracion y seleccione su impresora.",
                        "OK");
                    return;
                }

                var logo = LogoParaTicket(settings);
                var ticketBytes = _ticketEscPos.Construir(ticketText, ticket.Ticket, logo);

                await _printerService.PrintAsync(ticketBytes, settings.PrinterName, settings.PrinterAddress);
            }
            catch (Exception ex)
            {
                var mensaje = ex.Message ?? string.Empty;
                // A permission problem is recognised either by exception type or by the words
                // "permission" or "BLUETOOTH" in the message, and gets its own hint about the
                // nearby-devices permission.
                bool permiso = ex is UnauthorizedAccessException
                    || mensaje.Contains("permission", StringComparison.OrdinalIgnoreCase)
                    || mensaje.Contains("BLUETOOTH", StringComparison.OrdinalIgnoreCase);

                await _messageService.ShowAlertAsync(
                    "No se pudo imprimir",
                    permiso
                        ? "El ticket " + ticket.Ticket + " se guardo bien, pero falta el permiso de Bluetooth. Abra Configuracion de la app, permita Dispositivos cercanos y vuelva a intentar. El ticket se puede reimprimir desde el historial."
                        : "El ticket " + ticket.Ticket + " se guardo bien, pero no salio por la impresora. Revise que este encendida y emparejada. Puede reimprimirlo desde el historial.",
                    "OK");
            }
        }

        /// <summary>
        /// Renders the same text as the printout into a PDF, writes it to the app cache under a
        /// name stamped to the second, and hands the file to the system share sheet.
        /// </summary>
        private async Task ShareTicketAsync(TicketReturn ticket)
        {
            try
            {
                string ticketText = BuildTicketText(ticket);

                // Generar PDF usando PdfService
                byte[]? pdfBytes = await _pdfService.GenerateTicketPdfFromTextAsync(ticketText, ticket.Ticket);

                if (pdfBytes == null)
                {
                    await _messageService.ShowAlertAsync("Compartir", "El ticket " + ticket.Ticket + " se guardo bien, pero no se pudo preparar el archivo para compartir.", "OK");
                    return;
                }

                var fileName = $"Ticket_{ticket.Ticket}_{DateTime.Now:yyyyMMddHHmmss}.pdf";
                var tempFile = System.IO.Path.Combine(FileSystem.CacheDirectory, fileName);
                await File.WriteAllBytesAsync(tempFile, pdfBytes);

                await Share.Default.RequestAsync(new ShareFileRequest
                {
                    Title = "Ticket " + ticket.Ticket,
                    File = new ShareFile(tempFile)
                });
            }
            catch (Exception ex)
            {
                await _messageService.ShowAlertAsync("Compartir", "El ticket " + ticket.Ticket + " se guardo bien, pero no se pudo compartir: " + ex.Message, "OK");
            }
        }

        /// <summary>
        /// Layout: the headers, then one block per draw name with its subtotal, a column header and
        /// one row per play, then a grand total and any non-empty footers. Amounts use the N2
        /// format of the current culture.
        /// </summary>
        private string BuildTicketText(TicketReturn ticket)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(ticket.Header1);
            if (!string.IsNullOrWhiteSpace(ticket.Header2)) sb.AppendLine(ticket.Header2);
            if (!string.IsNullOrWhiteSpace(ticket.Tel)) sb.AppendLine($"Tel: {ticket.Tel}");
            sb.AppendLine($"Fecha: {ticket.Date}");
            sb.AppendLine($"Ticket: {ticket.Ticket}");

            var items = ticket.TicketItems ?? new List<TicketItem>();
            // Plays are grouped by the upper-cased lottery name or code, so items of the same draw
            // land in one block whatever their order.
            foreach (var grupo in items.GroupBy(i => NombreSorteo(i)))
            {
                sb.AppendLine(new string('=', TicketWidth));
                sb.AppendLine(TicketRow(grupo.Key + ":", $"{grupo.Sum(i => i.PlayedAmount):N2}"));
                sb.AppendLine(new string('=', TicketWidth));
                sb.AppendLine(TicketRow("JUGADA", "MONTO"));

                foreach (var jugada in grupo)
                {
                    string numero = FormatNumberByMode(jugada.PlayedNumbers ?? string.Empty, jugada.LotteryModeId);
                    // The short mode code is preferred and the mode name is used only when there
                    // is no code.
                    string modo = !string.IsNullOrWhiteSpace(jugada.ModeCode) ? jugada.ModeCode! : jugada.ModeName;
                    sb.AppendLine(TicketRow((numero + " " + modo).Trim(), $"{jugada.PlayedAmount:N2}"));
                }

                sb.AppendLine(new string('-', TicketWidth));
            }

            sb.AppendLine(TicketRow("TOTAL", $"{items.Sum(i => i.PlayedAmount):N2}"));
            sb.AppendLine();
            if (!string.IsNullOrEmpty(ticket.Footer1)) sb.AppendLine(ticket.Footer1);
            if (!string.IsNullOrEmpty(ticket.Footer2)) sb.AppendLine(ticket.Footer2);
            if (!string.IsNullOrEmpty(ticket.Footer3)) sb.AppendLine(ticket.Footer3);
            if (!string.IsNullOrEmpty(ticket.Footer4)) sb.AppendLine(ticket.Footer4);

            return sb.ToString();
        }

        /// <summary>
        /// Upper-casing the key also merges names that differ only in case into one group.
        /// </summary>
        private static string NombreSorteo(TicketItem item)
        {
            if (!string.IsNullOrWhiteSpace(item.LotteryName)) return item.LotteryName!.ToUpperInvariant();
            if (!string.IsNullOrWhiteSpace(item.LotteryCode)) return item.LotteryCode!.ToUpperInvariant();
            return "LOTERIA";
        }

        /// <summary>
        /// Left text is cut so at least one space separates it from the right text. With "JUGADA"
        /// and "MONTO": libre = 32 - 5 - 1 = 26, and "JUGADA" is padded to 27 and followed by
        /// "MONTO" for 32 characters. A 30-character left with "100.00" is cut to 25.
        /// </summary>
        internal static string TicketRow(string left, string right)
        {
            int libre = TicketWidth - right.Length - 1;
            if (libre < 1) libre = 1;
            if (left.Length > libre) left = left.Substring(0, libre);
            return left.PadRight(TicketWidth - right.Length) + right;
        }

        // el logo grande del ticket se imprime arriba solo si el vendedor lo tiene prendido.
        // la imagen se guardo chiquita desde Configuracion, asi que aqui no hay que achicarla
        private static byte[]? LogoParaTicket(Settings? settings)
        {
            if (settings == null || !settings.ShowLogoInTickets) return null;

            // The custom logo image wins over the bank logo; if neither is set, or the stored text
            // isn't valid base64, no logo is printed.
            var base64 = !string.IsNullOrWhiteSpace(settings.LogoImage) ? settings.LogoImage : settings.LogoBanca;
            if (string.IsNullOrWhiteSpace(base64)) return null;

            try
            {
                return Convert.FromBase64String(base64);
            }
            catch
            {
                return null;
            }
        }

        private void CalculateTotalSale()
        {
            // Sums the items currently in the sale; an empty list gives 0.
            TotalSale = CurrentSaleItems.Sum(x => x.Amount);
        }

        /// <summary>
        /// Public so the page can call it again. "Ninguna" is treated like no saved printer.
        /// Otherwise the saved name must appear in the service's current list. Any failure counts
        /// as not configured, which turns PuedeVenderEImprimir off.
        /// </summary>
        public async Task CheckPrinterConfiguredAsync()
        {
            try
            {
                var settings = await DatabaseService.GetConnection().Table<Settings>().FirstOrDefaultAsync();
                var savedName = settings?.PrinterName;

                if (string.IsNullOrWhiteSpace(savedName) || savedName == "Ninguna") { IsPrinterConfigured = false; return; }

                var printers = await _printerService.GetAvailablePrintersAsync();
                IsPrinterConfigured = printers != null && printers.Contains(savedName);
            }
            catch
            {
                IsPrinterConfigured = false;
            }
        }

        /// <summary>
        /// Typing a number is fresh input, so the pending auto reset is cancelled before the mode
        /// is detected again.
        /// </summary>
        partial void OnNumberPlayedChanged(string value)
        {
            _limpiezaAutomatica?.Cancel();
            UpdateDetectedMode();
        }

        /// <summary>
        /// Amount 0 maps to an empty box and other values to "0.##" invariant text. If the box
        /// already parses to the same value it is left alone, so keying "0" then "5" keeps "05"
        /// rather than becoming "5".
        /// </summary>
        partial void OnAmountChanged(decimal value)
        {
            var texto = value == 0 ? string.Empty : value.ToString("0.##", CultureInfo.InvariantCulture);

            // si el cajon ya dice ese mismo monto no se toca, asi no se pierde lo que se va tecleando
            if (!string.IsNullOrEmpty(MontoTexto) &&
                decimal.TryParse(MontoTexto, NumberStyles.Any, CultureInfo.InvariantCulture, out var actual) &&
                actual == value)
                return;

            if (MontoTexto != texto)
                MontoTexto = texto;
        }

        partial void OnCampoActivoChanged(string value)
        {
            OnPropertyChanged(nameof(EscribiendoNumero));
            OnPropertyChanged(nameof(EscribiendoMonto));
        }

        /// <summary>
        /// Unparseable or empty text sets Amount to 0, and the decimal setter raises
        /// OnAmountChanged only when the value actually changes.
        /// </summary>
        partial void OnMontoTextoChanged(string value)
        {
            _limpiezaAutomatica?.Cancel();
            Amount = decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var monto) ? monto : 0;
        }

        /// <summary>
        /// All number formatting by mode goes through Jugadas.FormatoNumero, for both the sale list
        /// and the printed ticket.
        /// </summary>
        private static string FormatNumberByMode(string input, int modeId)
        {
            return Jugadas.FormatoNumero(input, modeId);
        }

        /// <summary>
        /// A short toast at text size 14, used for confirmations that need no answer.
        /// </summary>
        private static async Task ShowEphemeralMessage(string message)
        {
            await Toast.Make(message, CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
        }
    }
}
