/*
 * Edits the app's local configuration: theme, logo, company details, ticket header and footer,
 * page breaks and the receipt printer. The constructor starts LoadSettingsAsync, which copies the
 * first Settings row (or defaults) into bindable properties and fills the printer list.
 * GuardarFilaAsync writes all of them back and inserts the row when none exists. Printer commands
 * list, search, pair, test and remove Bluetooth printers, keeping the chosen name in
 * SelectedPrinter and its address in _printerAddress. A theme change applies to the app at once;
 * other edits take effect only when saved.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LoteriasApp.Models;
using LoteriasApp.Models.Enums;
using LoteriasApp.Services;

namespace LoteriasApp.ViewModels
{
    public partial class SettingsViewModel : ObservableObject
    {
        private readonly IPrinterService _printerService;
        private readonly IPdfService _pdfService;
        private readonly IMessageService _messageService;
        /// <summary>
        /// Logo bytes as base64, the form stored in the row; a copy of the image also sits at
        /// LogoPath for display.
        /// </summary>
        private string? _logoBase64;
        /// <summary>
        /// Address of the chosen printer; it is saved only together with a printer name.
        /// </summary>
        private string? _printerAddress;

        public List<string> ThemeOptions { get; } = new() { "Sistema", "Claro", "Oscuro" };

        [ObservableProperty]
        private string _selectedTheme = "Sistema";

        [ObservableProperty]
        private ImageSource? _logoImageSource;

        [ObservableProperty]
        private bool _hasLogo;

        [ObservableProperty]
        private int _logoWidth = 120;

        [ObservableProperty]
        private int _logoHeight = 60;

        [ObservableProperty]
        private bool _showLogoInTickets;

        [ObservableProperty]
        private bool _showLogoInReports;

        [ObservableProperty]
        private string _companyName = string.Empty;

        [ObservableProperty]
        private string _companyPhone = string.Empty;

        [ObservableProperty]
        private string _companyAddress = string.Empty;

        [ObservableProperty]
        private bool _showCompanyInfo;

        [ObservableProperty]
        private ObservableCollection<string> _availablePrinters = new();

        [ObservableProperty]
        private string? _selectedPrinter;

        [ObservableProperty]
        private string _estadoImpresora = string.Empty;

        [ObservableProperty]
        private bool _buscandoImpresoras;

        [ObservableProperty]
        private ObservableCollection<ImpresoraBluetooth> _impresorasEncontradas = new();

        [ObservableProperty]
        private bool _brakePage;

        [ObservableProperty]
        private string _ticketHeader = string.Empty;

        [ObservableProperty]
        private string _ticketFooter = string.Empty;

        public SettingsViewModel(IPrinterService printerService, IPdfService pdfService, IMessageService messageService)
        {
            _printerService = printerService;
            _pdfService = pdfService;
            _messageService = messageService;
            _ = LoadSettingsAsync();
        }

        private static Task<Settings?> FilaAsync() =>
            DatabaseService.GetConnection().Table<Settings>().FirstOrDefaultAsync();

        private async Task LoadSettingsAsync()
        {
            var s = await FilaAsync() ?? new Settings();
            // An unknown stored theme falls back to Sistema, so the picker always holds one of its
            // options.
            SelectedTheme = ThemeOptions.Contains(s.Theme) ? s.Theme : "Sistema";
            _logoBase64 = s.LogoImage;
            // The stored logo is rewritten to LogoPath on every load, because the displayed image
            // comes from that file and not from the base64 text.
            if (!string.IsNullOrEmpty(_logoBase64))
                await File.WriteAllBytesAsync(LogoPath, Convert.FromBase64String(_logoBase64));
            MostrarLogo();
            LogoWidth = s.LogoWidth;
            LogoHeight = s.LogoHeight;
            ShowLogoInTickets = s.ShowLogoInTickets;
            ShowLogoInReports = s.ShowLogoInReports;
            CompanyName = s.CompanyName ?? string.Empty;
            CompanyPhone = s.CompanyPhone ?? string.Empty;
            CompanyAddress = s.CompanyAddress ?? string.Empty;
            ShowCompanyInfo = s.ShowCompanyInfo;
            BrakePage = s.BrakePage;
            TicketHeader = s.TicketHeader ?? string.Empty;
            TicketFooter = s.TicketFooter ?? string.Empty;
            // The printer list loads before the saved name is restored, and a saved printer
            // missing from the list is appended so it can still be selected.
            await LoadPrinterListAsync();
            if (!string.IsNullOrWhiteSpace(s.PrinterName))
            {
                if (!AvailablePrinters.Contains(s.PrinterName)) AvailablePrinters.Add(s.PrinterName);
                SelectedPrinter = s.PrinterName;
            }
            // This must follow the SelectedPrinter assignment, because that change runs
            // OnSelectedPrinterChanged, which sets the address from the still-empty found list;
            // the saved address is restored here.
            _printerAddress = s.PrinterAddress;
            EstadoImpresora = SelectedPrinter == null ? "Sin impresora seleccionada" : $"Impresora: {SelectedPrinter}";
        }

        partial void OnSelectedThemeChanged(string value)
        {
            // With no running application there is nothing to theme; otherwise any unknown value
            // falls back to the system setting.
            if (Application.Current == null) return;
            Application.Current.UserAppTheme = value switch
            {
                "Claro" => AppTheme.Light,
                "Oscuro" => AppTheme.Dark,
                _ => AppTheme.Unspecified
            };
        }

        private static string LogoPath => Path.Combine(FileSystem.AppDataDirectory, "logo");

        private void MostrarLogo()
        {
            HasLogo = !string.IsNullOrEmpty(_logoBase64);
            // The displayed image always comes from the file at LogoPath, while HasLogo only
            // checks that base64 text is present.
            LogoImageSource = HasLogo ? ImageSource.FromFile(LogoPath) : null;
        }

        // el logo elegido se copia a la carpeta de la app y se guarda en base64 (lo leen el PDF y el ticket)
        [RelayCommand]
        private async Task SelectLogoAsync()
        {
            var archivo = await FilePicker.Default.PickAsync(new PickOptions
            {
                PickerTitle = "Seleccionar Logo",
                FileTypes = FilePickerFileType.Images
            });
            if (archivo == null) return;

            // The picked file overwrites the previous logo at LogoPath and is then read back into
            // base64, so the file and the text hold the same bytes.
            File.Copy(archivo.FullPath, LogoPath, true);
            _logoBase64 = Convert.ToBase64String(await File.ReadAllBytesAsync(LogoPath));
            MostrarLogo();
        }

        [RelayCommand]
        private async Task LoadPrinterListAsync()
        {
            var lista = await _printerService.GetAvailablePrintersAsync();
            // The current choice is remembered across the list swap and reapplied when the new
            // list still contains it.
            var elegida = SelectedPrinter;
            AvailablePrinters = lista ?? new ObservableCollection<string>();
            if (elegida != null && AvailablePrinters.Contains(elegida)) SelectedPrinter = elegida;
        }

        [RelayCommand]
        private async Task BuscarImpresorasAsync()
        {
            BuscandoImpresoras = true;
            EstadoImpresora = "Buscando impresoras...";
            try
            {
                var encontradas = await _printerService.BuscarImpresorasAsync();
                ImpresorasEncontradas = new ObservableCollection<ImpresoraBluetooth>(encontradas);
                // Errors only change the status text, and the searching flag is cleared in finally
                // whatever happens.
                EstadoImpresora = encontradas.Count == 0
                    ? "No se encontraron impresoras"
                    : $"{encontradas.Count} impresora(s) encontrada(s). Toque una para emparejar.";
            }
            catch (Exception ex)
            {
                EstadoImpresora = "No se pudo buscar: " + ex.Message;
            }
            finally
            {
                BuscandoImpresoras = false;
            }
        }

        [RelayCommand]
        private async Task EmparejarAsync(ImpresoraBluetooth impresora)
        {
            if (impresora == null) return;
            // Pairing is attempted only for printers not yet paired; a failed attempt leaves the
            // current selection unchanged.
            if (!impresora.Emparejada && !await _printerService.EmparejarAsync(impresora.Direccion))
            {
                EstadoImpresora = $"No se pudo emparejar con {impresora.Nombre}";
                return;
            }
            impresora.Emparejada = true;
            // The collection is replaced with a copy so bindings re-read the items and show the
            // changed Emparejada.
            ImpresorasEncontradas = new ObservableCollection<ImpresoraBluetooth>(ImpresorasEncontradas);
            await LoadPrinterListAsync();
            if (!AvailablePrinters.Contains(impresora.Nombre)) AvailablePrinters.Add(impresora.Nombre);
            // Setting SelectedPrinter recomputes the address from the found list, and the next
            // line then sets it directly from the paired printer.
            SelectedPrinter = impresora.Nombre;
            _printerAddress = impresora.Direccion;
            EstadoImpresora = $"Emparejada con {impresora.Nombre}. Guarde para usarla.";
        }

        /// <summary>
        /// Looks the name up among printers found by the last search; a null name or one not found
        /// there leaves the address null.
        /// </summary>
        partial void OnSelectedPrinterChanged(string? value)
        {
            // sin direccion conocida, PrinterService la busca por nombre entre las emparejadas
            _printerAddress = ImpresorasEncontradas.FirstOrDefault(i => i.Nombre == value)?.Direccion;
        }

        [RelayCommand]
        private async Task ProbarImpresoraAsync()
        {
            if (string.IsNullOrWhiteSpace(SelectedPrinter))
            {
                EstadoImpresora = "Seleccione una impresora primero";
                return;
            }
            // The test sends only the selected name, not the stored address.
            var (ok, log) = await _printerService.ProbarImpresoraAsync(SelectedPrinter);
            EstadoImpresora = ok ? $"Prueba enviada a {SelectedPrinter}" : $"Falló la prueba: {log}";
        }

        [RelayCommand]
        private async Task QuitarImpresoraAsync()
        {
            SelectedPrinter = null;
            _printerAddress = null;
            // Removal clears the printer in the stored row at once, without waiting for Save,
            // while other unsaved edits stay only in memory.
            var fila = await FilaAsync();
            if (fila != null)
            {
                fila.PrinterName = string.Empty;
                fila.PrinterAddress = null;
                await DatabaseService.GetConnection().UpdateAsync(fila);
            }
            EstadoImpresora = "Sin impresora seleccionada";
        }

        private async Task GuardarFilaAsync()
        {
            var conn = DatabaseService.GetConnection();
            var fila = await FilaAsync();
            // Inserts when no row exists and updates otherwise, so repeated saves edit the same
            // first row.
            var nueva = fila == null;
            fila ??= new Settings();
            fila.Theme = SelectedTheme;
            fila.LogoImage = _logoBase64;
            fila.LogoWidth = LogoWidth;
            fila.LogoHeight = LogoHeight;
            fila.ShowLogoInTickets = ShowLogoInTickets;
            fila.ShowLogoInReports = ShowLogoInReports;
            fila.CompanyName = CompanyName;
            fila.CompanyPhone = CompanyPhone;
            fila.CompanyAddress = CompanyAddress;
            fila.ShowCompanyInfo = ShowCompanyInfo;
            fila.PrinterName = SelectedPrinter ?? string.Empty;
            // With no printer chosen, the address is stored as null even if one was remembered.
            fila.PrinterAddress = SelectedPrinter == null ? null : _printerAddress;
            fila.BrakePage = BrakePage;
            fila.TicketHeader = TicketHeader;
            fila.TicketFooter = TicketFooter;
            if (nueva) await conn.InsertAsync(fila);
            else await conn.UpdateAsync(fila);
        }

        [RelayCommand]
        private async Task SaveSettingsAsync()
        {
            await GuardarFilaAsync();
            await _messageService.ShowToastAsync("Configuración guardada");
        }

        // ticket de muestra con lo que se acaba de poner (se guarda antes, el PDF lee la configuracion)
        [RelayCommand]
        private async Task PreviewAsync()
        {
            await GuardarFilaAsync();
            var muestra = new Ticket { UniqueCode = "VISTA-PREVIA", CreatedDate = DateTime.Now, Status = TicketStatus.Active };
            var pdf = await _pdfService.GenerateTicketPdfAsync(0, muestra, new List<TicketDetail>());
            if (pdf == null)
            {
                await _messageService.ShowAlertAsync("Vista Previa", "No se pudo crear la vista previa.");
                return;
            }
            // The PDF goes to the cache under a fixed name, so each preview overwrites the last,
            // and is then offered through the system share sheet.
            var ruta = Path.Combine(FileSystem.CacheDirectory, "vista_previa.pdf");
            await File.WriteAllBytesAsync(ruta, pdf);
            await Share.Default.RequestAsync(new ShareFileRequest { Title = "Vista Previa", File = new ShareFile(ruta) });
        }
    }
}
