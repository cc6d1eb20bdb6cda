using LoteriasApp.Models.Views;
using LoteriasApp.Services;
using LoteriasApp.ViewModels;
using System.Diagnostics;
using ZXing.Net.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace LoteriasApp.Views;

public partial class SalePage : ContentPage
{
    // Evita abrir dos búsquedas a la vez (taps rápidos / doble evento)
    private bool _isSearching = false;
    private bool _isBarcodePageOpening = false;

    // Cache de estilos por lotería (TTL corto)
    private readonly Dictionary<string, LoteryStyle> _styleCache = new();
    private readonly Dictionary<string, DateTime> _styleCacheExpiry = new();
    private readonly TimeSpan _styleCacheTtl = TimeSpan.FromSeconds(30);

    private const string BarcodeTestCode = "PDV20260419-12-3426118";

    public SalePage()
    {
        InitializeComponent();
        BindingContext = new SaleViewModel();
    }
    protected override void OnAppearing()
    {
        base.OnAppearing();

        MessagingCenter.Subscribe<SaleItemListPage, SaleItemView>(this, "SaleItemUpdated", async (sender, editedItem) =>
        {
            if (BindingContext is SaleViewModel vm)
            {
                // Update placeholders in case lottery configuration/max-number changed
                vm.RefreshLimits();
                await vm.UpdateItemAsync(editedItem);
            }
        });
        MessagingCenter.Subscribe<SaleItemListPage, List<SaleItemView>>(this, "SaleItemsClosed", async (sender, itemsList) =>
        {
            if (BindingContext is SaleViewModel vm)
            {
                vm.RefreshLimits();
                if (itemsList != null)
                {
                    foreach (var item in itemsList)
                    {
                        await vm.UpdateItemAsync(item);
                    }
                }
            }
        });
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        MessagingCenter.Unsubscribe<SaleItemListPage, List<SaleItemView>>(this, "SaleItemsClosed");
        MessagingCenter.Unsubscribe<SaleItemListPage, SaleItemView>(this, "SaleItemUpdated");
        _resultCts?.Cancel();
    }

     

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        if (this.Handler == null)
        {
            await Task.Delay(100);
        }

        LotteryApp.Instance.OnRemoveSaleItemRequested -= OnRemoveSaleItemRequest;
        LotteryApp.Instance.OnRemoveSaleItemRequested += OnRemoveSaleItemRequest;

        if (BindingContext is SaleViewModel vm && vm.CurrentSale is null)
        {
            await vm.LoadAsync();
        }
        edtAmount.Dispatcher.Dispatch(() => edtAmount.Focus());
    }

     
    async void ManualEntry_Clicked(object sender, EventArgs e)
    {
        LotteryApp.Instance.IsBeingBarcodeScanned = false;

        // Barcode straight from the sale number button
        if (sender is Button programmaticBtn && programmaticBtn.CommandParameter is LoteriasApp.Models.Repositories.DALSale dalSale)
        {
            if (BindingContext is SaleViewModel vm)
            {
                UpdateStatus("🔍 Cargando datos del número...");

                try
                {
                    var dispatchResult = await vm.DispatchBarcodeCodeAsync(dalSale.Barcode);
                    if (dispatchResult.IsTicket)
                    {
                        // Show sale resume
                        await Navigation.PushModalAsync(new SaleResumePage(dispatchResult.Sale!));
                    }
                    else if (dispatchResult.IsHotSpot && dispatchResult.Sale != null)
                    {
                        // Show sale resume
                        await Navigation.PushModalAsync(new SaleResumePage(dispatchResult.Sale));
                    }
                    else if (dispatchResult.IsCombo && dispatchResult.Sale != null)
                    {
                        // Navigate to combo sale page
                        await Navigation.PushModalAsync(new SaleBarcodePage(dispatchResult.Sale.Barcode!, vm.CurrentSale!.LotteryId));
                    }
                    else
                    {
                        await Navigation.PushModalAsync(new SaleBarcodePage(dalSale.Barcode!, vm.CurrentSale!.LotteryId));
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"❌ ManualEntry_Clicked barcode error: {ex.Message}");
                    await DisplayAlert("Error", $"No se pudo cargar el número: {ex.Message}", "OK");
                }
            }

            return;
        }

        // Barcode entry
        if (!string.IsNullOrWhiteSpace(edtBarcode.Text) && BindingContext is SaleViewModel barcodeVm)
        {
            UpdateStatus("🔍 Buscando código de barras...");

            try
            {
                var dispatchResult = await barcodeVm.DispatchBarcodeCodeAsync(edtBarcode.Text);
                if (dispatchResult.IsTicket && dispatchResult.Sale != null)
                {
                    // Show sale resume
                    await Navigation.PushModalAsync(new SaleResumePage(dispatchResult.Sale));
                }
                else if (dispatchResult.IsHotSpot && dispatchResult.Sale != null)
                {
                    // Show sale resume
                    await Navigation.PushModalAsync(new SaleResumePage(dispatchResult.Sale));
                }
                else if (dispatchResult.IsCombo && dispatchResult.Sale != null)
                {
                    // Navigate to combo sale page
                    barcodeVm.CurrentSale = dispatchResult.Sale;
                    await Navigation.PushModalAsync(new SaleBarcodePage(dispatchResult.Sale.Barcode!, barcodeVm.CurrentSale!.LotteryId));
                }
                else
                {
                    await Navigation.PushModalAsync(
                        new SaleBarcodePage(
                            edtBarcode.Text.Trim(),
                            barcodeVm.CurrentSale!.LotteryId));
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"❌ ManualEntry_Clicked barcode entry error: {ex.Message}");
                await DisplayAlert("Error", $"No se pudo cargar el código: {ex.Message}", "OK");
            }

            return;
        }

        // Input manual de número
        if (!string.IsNullOrWhiteSpace(edtManualNumber.Text))
        {
            if (BindingContext is SaleViewModel viewModel)
            {
                UpdateStatus("🔍 Buscando número...");

                // Convertir texto a número
                if (long.TryParse(edtManualNumber.Text.Trim(), out long manualBarcode))
                {
                    await viewModel.LoadDataForManualBarcodeAsync(manualBarcode);
                    await Dispatcher.DispatchAsync(async () =>
                    {
                        if (string.IsNullOrEmpty(edtNumbers.Text) && !string.IsNullOrEmpty(viewModel.PreviousNumbersPlayed))
                            edtNumbers.Text = viewModel.PreviousNumbersPlayed;

                        await Task.Delay(200);
                        edtNumbers.Focus();
                        edtNumbers.CursorPosition = edtNumbers.Text?.Length ?? 0;
                    });
                }
                else
                {
                    await DisplayAlert("Error", "Número inválido", "OK");
                }
            }
            return;
        }

        await DisplayAlert("Sin datos", "No hay un número o código seleccionado", "OK");
    }
    /// <summary>
    /// Handler para búsqueda de códigos de barras
    /// </summary>
    async void Barcode_Completed(object? sender, EventArgs e)
    {
        LotteryApp.Instance.IsBeingBarcodeScanned = false;
        try
        {
              
            ManualEntry_Clicked(e, e);

          
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"No se pudo cargar el código de barras: {ex.Message}", "OK");
        }
    }
    async void Amount_Completed(object? sender, EventArgs e)
    {
        LotteryApp.Instance.IsBeingBarcodeScanned = false;
        try
        {
       
            if (BindingContext is SaleViewModel viewModel)
            { 
                if (string.IsNullOrEmpty(edtNumbers.Text) && !string.IsNullOrEmpty(viewModel.PreviousNumbersPlayed))
                    edtNumbers.Text = viewModel.PreviousNumbersPlayed;

                await Task.Delay(200);
                edtNumbers.Focus();
                edtNumbers.CursorPosition = edtNumbers.Text?.Length ?? 0;

            }
        }
        catch (Exception ex)
        {
           System.Diagnostics.Debug.WriteLine($"Error en Amount_Completed: {ex}");
        }
 
    }

    /// <summary>
    /// Handler para búsqueda por número manual
    /// </summary>
    async void ManualNumber_Completed(object? sender, EventArgs e)
    {
        LotteryApp.Instance.IsBeingBarcodeScanned = false;
      
        try
        {
            if (BindingContext is SaleViewModel viewModel)
            {
                UpdateStatus("🔍 Buscando número...");

                // Convertir texto a número
                if (long.TryParse(edtManualNumber.Text?.Trim(), out long manualBarcode))
                {
                    await viewModel.LoadDataForManualBarcodeAsync(manualBarcode);
                    await Dispatcher.DispatchAsync(async () =>
                    {
                        if (string.IsNullOrEmpty(edtNumbers.Text) && !string.IsNullOrEmpty(viewModel.PreviousNumbersPlayed))
                            edtNumbers.Text = viewModel.PreviousNumbersPlayed;

                        await Task.Delay(200);
                        edtNumbers.Focus();
                        edtNumbers.CursorPosition = edtNumbers.Text?.Length ?? 0;
                    });
                }
                else
                {
                    await DisplayAlert("Error", "Número inválido", "OK");
                }
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"❌ ManualNumber_Completed: {ex.Message}");
            await DisplayAlert("Error", $"No se pudo cargar el número: {ex.Message}", "OK");
        }
    }
    async void ManualNumber_TextChanged(object? sender, TextChangedEventArgs e)
    {
        LotteryApp.Instance.IsBeingBarcodeScanned = false;
        if (BindingContext is SaleViewModel viewModel)
        {
             viewModel.TranslateNumber(e.NewTextValue);
        }
    }
    /// <summary>
    /// Aplica estilos visuales según la lotería seleccionada (con cache y ejecución en background).
    /// </summary>
    private async Task ApplyLotteryStylesAsync(int lotteryId, CancellationToken cancellationToken = default)
    {
        if (lotteryId <= 0)
        {
            ApplyDefaultCssStyles();
            return;
        }

        // Determine cache key (depends on premium flag)
        var isPremium = LotteryApp.Instance.CurrentLottery?.Premium == true;
        var cacheKey = $"{lotteryId}|{isPremium}";

        try
        {
            // Try cache first
            if (_styleCache.TryGetValue(cacheKey, out var cached) &&
                _styleCacheExpiry.TryGetValue(cacheKey, out var expiry) &&
                expiry > DateTime.UtcNow)
            {
                ApplyStyleToUI(cached, isPremium);
                return;
            }

            if (LotteryApp.Instance.CurrentLottery == null)
            {
                ApplyDefaultCssStyles();
                return;
            }

            // Fetch style on background thread to avoid blocking UI
            var style = await Task.Run(async () =>
            {
                // If caller requested cancellation, observe it
                cancellationToken.ThrowIfCancellationRequested();

                return await LotteryApp.Instance.CurrentLottery.GetStyleAsync(
                    includeBackgroundImage: true);
            }, cancellationToken);

            // Save to cache
            _styleCache[cacheKey] = style;
            _styleCacheExpiry[cacheKey] = DateTime.UtcNow.Add(_styleCacheTtl);

            // Apply UI changes on main thread
            await Dispatcher.DispatchAsync(() => ApplyStyleToUI(style, isPremium));
        }
        catch (OperationCanceledException)
        {
            // Expected when user changes lottery quickly; silently ignore
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error applying styles: {ex.Message}");
            ApplyDefaultCssStyles();
        }
    }
 
    protected override async void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        LotteryApp.Instance.OnSizeAllocated(width, height);
        edtAmount.Dispatcher.Dispatch(() => edtAmount.Focus());
        if (width <= 10 || height <= 10) return;

        double per = (width) / 100;

        leftGroup.WidthRequest = per * 50.0;
        rightGroup.WidthRequest = per * 50.0;
        var vm = (SaleViewModel)BindingContext;
        var cs = vm.CurrentSale;
        var lp = LotteryApp.Instance.CurrentLottery;

        if (cs == null || lp == null) return;
        if (cs.ModeId == 24 && cs.CurrentSaleItems.Count > 0)
        {
            var item = cs.CurrentSaleItems.FirstOrDefault();
            if (item == null) return;
            if (item.LotteryId != lp.LotteryId && item.ModeId != cs.CurrentSaleMode?.ModeId)
            {
                edtAmount.Dispatcher.Dispatch(() => edtAmount.Focus());
                bool action = await DisplayAlert($"{item.LotteryAbbreviation} - ({item.ModeName})", "¿Quieres borrar toda la ventanilla?", "Sí", "No");
                if (action)
                {
                    await vm.GetFinalResultAsync();
                }
            }
        }

    }

    /// <summary>
    /// Manejar la solicitud de eliminar un artículo de venta.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="itemView"></param>
    private async void OnRemoveSaleItemRequest(object? sender, SaleItemView itemView)
    {
        await esconderListaAsync();
    }

    private async void ToggleSaleItemList_Clicked(object? sender, EventArgs e)
    {
        if (BindingContext is not SaleViewModel vm) return;
        var sale = vm.CurrentSale;
        if (sale == null || sale.CurrentSaleItems.Count == 0) return;

        if (IsPlayItemListOverlayOpen())
        {
            await esconderListaAsync();
            return;
        }

        OpenSaleItemsPopup(vm);
    }

 

    private async void ScanBarcode_Clicked(object sender, EventArgs e)
    {
        try
        {
         

            if (BindingContext is SaleViewModel vm)
            {

                resultView.Text = "🔍 Buscando código de barras...";
                LotteryApp.Instance.IsBeingBarcodeScanned = true;
                var simulateTyping = LotteryApp.Instance.CurrentDevice?.ToLower().Contains("netum") == true;
                var testBarcodePage = new BarcodeScanPage(simulateTyping, true); 
                await Navigation.PushModalAsync(testBarcodePage);
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"❌ ScanBarcode_Clicked error: {ex.Message}");
            await DisplayAlert("Error", $"No se pudo escanear el código: {ex.Message}", "OK");
        }
    }
    async void ScanQrCode_Clicked(object sender, EventArgs e)
    {
        LotteryApp.Instance.IsBeingBarcodeScanned = false;

        if (BindingContext is not SaleViewModel vm)
            return;

        try
        {
            // Abrir página QR
            var qrPage = new QrScanPage(LotteryApp.Instance.CurrentDevice?.ToLower().Contains("netum") == true, false);
            await Navigation.PushModalAsync(qrPage);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"❌ ScanQrCode_Clicked error: {ex.Message}");
            await DisplayAlert("Error", "Error al escanear el código QR", "OK");
        }
    }

    private async void OpenBarcodeTestPage_Clicked(object sender, EventArgs e)
    {
        LotteryApp.Instance.IsBeingBarcodeScanned = true;
        // Try to open the test barcode page and display its result when closed
        var simulateTyping = LotteryApp.Instance.CurrentDevice?.ToLower().Contains("netum") == true;
        var testBarcodePage = new BarcodeScanPage(simulateTyping, true);
        await Navigation.PushModalAsync(testBarcodePage);
     
    }

    private async void ToggleBarcodeInput_Clicked(object sender, EventArgs e)
    {
        try
        {
            if (BindingContext is not SaleViewModel vm) return;

            // Toggle the visibility
            vm.ShowBarcodeScan = !vm.ShowBarcodeScan;
            vm.ShowManualInput = !vm.ShowBarcodeScan;

            // Update the icon to reflect current state
            var icon = button.GetVisualTreeDescendants().OfType<Image>().FirstOrDefault();
            if (icon != null)
            {
                icon.Source = button.GetButtonImageSource($"{vm.SaleModeVisibilityMode.ToLower()}.png");
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error toggling barcode input: {ex}");
        }
    }

    async void ChangeVisibilityModeCaption()
    {
        
         
        if (BindingContext is not SaleViewModel vm) return;
        if (!LotteryApp.Instance.ShowBarcodeScanButtonBasedOnSale) return;

        // Ensure current state
        vm.EnsureBarcodeOrManualVisibility();

        // Update view model mode caption
        vm.UpdateVisibilityMode();

        // Update the icon to reflect current state
        var buttonDesc = button.GetVisualTreeDescendants().OfType<Image>().FirstOrDefault();
        if (buttonDesc != null)
        {
            buttonDesc.Source = button.GetButtonImageSource($"{vm.SaleModeVisibilityMode.ToLower()}.png");
        } 
    }

    private CancellationTokenSource? _resultCts;
    private void UpdateStatus(string text)
    {
        resultView.Text = text;
        resultView.IsVisible = true;
        resultView.Opacity = 1;

        _resultCts?.Cancel();
        _resultCts = new CancellationTokenSource();
        var token = _resultCts.Token;

        _ = FadeOutAfterDelay(token);
    }

    private async Task FadeOutAfterDelay(CancellationToken token)
    {
        try
        {
            await Task.Delay(10000, token); // Espera 10 segundos
            if (token.IsCancellationRequested)
                return;

          

            await resultView.FadeTo(0, 500, Easing.CubicIn);
            resultView.IsVisible = false;
        }
        catch (TaskCanceledException)
        {
            // Die Aktion wurde abgebrochen, nichts zu tun
        }
    }

}
