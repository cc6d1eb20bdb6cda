/*
 * Builds the page's XAML content, then binds it to the view model supplied by the caller.
 */
using LoteriasApp.ViewModels;

namespace LoteriasApp.Views;

public partial class CloseDayPage : ContentPage
{
    public CloseDayPage(CloseDayViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
