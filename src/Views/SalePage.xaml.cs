/*
 * Shows the sale page bound to the SaleViewModel passed to its constructor, and calls that view
 * model's printer check each time the page appears.
 */
using LoteriasApp.ViewModels;

namespace LoteriasApp.Views;

public partial class SalePage : ContentPage
{
    public SalePage(SaleViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // The pattern match skips the check if the binding context no longer holds a
        // SaleViewModel.
        if (BindingContext is SaleViewModel vm)
        {
            vm.CheckPrinterConfiguredAsync();
        }
    }
}
