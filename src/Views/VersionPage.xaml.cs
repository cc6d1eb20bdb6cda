/*
 * Shows a page whose XAML bindings read from the constructor-supplied VersionViewModel.
 */
using LoteriasApp.ViewModels;

namespace LoteriasApp.Views;

public partial class VersionPage : ContentPage
{
    public VersionPage(VersionViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
