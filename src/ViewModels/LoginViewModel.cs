/*
 * Drives a two-step login in which one Password field takes the six-digit bank code first and then
 * the four-digit vendor PIN. Login checks length and digits for the current step, then calls
 * ValidarBancaAsync or IniciarSesionAsync with IsLoading raised, turning any exception into an
 * error message. A valid code saves vendor info, applies the stored currency and flips
 * IsVendorValidated. A valid PIN saves the session and replaces the root page with the shell.
 * ResetVendor returns to the first step.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LoteriasApp.Helpers;
using LoteriasApp.Models.Api;
using LoteriasApp.Services.Api;

namespace LoteriasApp.ViewModels;

// paso 1: codigo de la banca (6 digitos); paso 2: PIN del vendedor (4 digitos). El mismo cajon (Password) sirve a los dos.
public partial class LoginViewModel : CargaViewModel
{
    private readonly ILoginApiService _loginApi;
    private readonly IAuthSessionService _authSession;
    /// <summary>
    /// Kept from step one because the PIN request sends it together with the PIN; ResetVendor
    /// clears it.
    /// </summary>
    private string _codigoBanca = string.Empty;

    [ObservableProperty]
    private bool _isVendorValidated;

    [ObservableProperty]
    private string _vendorName = string.Empty;

    [ObservableProperty]
    private string _slogan = string.Empty;

    [ObservableProperty]
    private string _password = string.Empty;

    public string VersionApp => "v" + AppInfo.Current.VersionString;

    public LoginViewModel(ILoginApiService loginApi, IAuthSessionService authSession)
    {
        _loginApi = loginApi;
        _authSession = authSession;
    }

    [RelayCommand]
    private async Task Login()
    {
        var texto = (Password ?? string.Empty).Trim();
        MostrarError(string.Empty);

        int largo = IsVendorValidated ? 4 : 6;
        // For example, on step one "12345" fails on length and "12a456" fails on a non-digit; both
        // stop before any network call.
        if (texto.Length != largo || !texto.All(char.IsDigit))
        {
            MostrarError(IsVendorValidated ? "Ingrese su PIN de 4 digitos." : "Ingrese los 6 digitos del codigo de su banca.");
            return;
        }

        IsLoading = true;
        try
        {
            if (!IsVendorValidated)
                await ValidarBancaAsync(texto);
            else
                await IniciarSesionAsync(texto);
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

    private async Task ValidarBancaAsync(string codigo)
    {
        var pantalla = DeviceDisplay.Current.MainDisplayInfo;
        var vendor = await _loginApi.ValidateVendorAsync(new DeviceData
        {
            code = codigo,
            platform = DeviceInfo.Current.Platform.ToString(),
            version = DeviceInfo.Current.VersionString,
            manufacturer = DeviceInfo.Current.Manufacturer,
            model = DeviceInfo.Current.Model,
            screenHeight = pantalla.Height,
            screenWidth = pantalla.Width,
            scale = pantalla.Density
        });

        // A null reply or an OwnerId of zero or below means the code was rejected; the server's
        // msg is shown when it has one.
        if (vendor == null || vendor.OwnerId <= 0)
        {
            MostrarError(string.IsNullOrWhiteSpace(vendor?.msg) ? "Codigo de banca no valido. Verifique los 6 digitos." : vendor.msg!);
            return;
        }

        await _authSession.SaveVendorInfoAsync(vendor.OwnerId, vendor.Name ?? string.Empty, vendor.Slogan ?? string.Empty, vendor.CurrencySymbol ?? string.Empty);
        // The currency is applied right after the vendor info is saved, because that save includes
        // the currency symbol.
        Moneda.AplicarGuardada();

        _codigoBanca = codigo;
        VendorName = vendor.Name ?? string.Empty;
        Slogan = vendor.Slogan ?? string.Empty;
        // Password is cleared so the same field starts empty for the PIN.
        Password = string.Empty;
        IsVendorValidated = true;
    }

    private async Task IniciarSesionAsync(string pin)
    {
        var perfil = await _loginApi.ValidateUserDataAsync(new LoginModelNew(_codigoBanca, pin));
        // A missing user or an empty token counts as a failed PIN, and the field is cleared so the
        // user retypes it.
        if (perfil?.user == null || string.IsNullOrEmpty(perfil.token))
        {
            var msg = perfil?.objErrorModel?.msg;
            MostrarError(string.IsNullOrWhiteSpace(msg) ? "PIN incorrecto." : msg);
            Password = string.Empty;
            return;
        }

        await _authSession.SaveSessionAsync(perfil);
        Password = string.Empty;
        App.NavigateToRootPage(new AppShell());
    }

    [RelayCommand]
    private void ResetVendor()
    {
        _codigoBanca = string.Empty;
        VendorName = string.Empty;
        Slogan = string.Empty;
        Password = string.Empty;
        MostrarError(string.Empty);
        IsVendorValidated = false;
    }
}
