/*
 * Binds this page to the view model passed to its constructor, then runs that view model's load
 * command each time the page appears, provided the command reports it can execute.
 */
using LoteriasApp.ViewModels;
using Microsoft.Maui.Controls;

namespace LoteriasApp.Views;

public partial class MisNumerosPage : ContentPage
{
    public MisNumerosPage(MisNumerosViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Cargar datos al aparecer
        if (BindingContext is MisNumerosViewModel vm && vm.CargarCommand.CanExecute(null))
            vm.CargarCommand.Execute(null);
    }
}
