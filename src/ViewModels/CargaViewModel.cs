using CommunityToolkit.Mvvm.ComponentModel;

namespace LoteriasApp.ViewModels;

// Lo que toda pantalla que consulta al servidor muestra: cargando y el error
public abstract partial class CargaViewModel : ObservableObject
{
    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _hasError;

    [ObservableProperty]
    private string _errorMessage = string.Empty;

    protected void MostrarError(string mensaje)
    {
        ErrorMessage = mensaje;
        HasError = !string.IsNullOrEmpty(mensaje);
    }
}
