using LoteriasApp.ViewModels;

namespace LoteriasApp.Views;

public partial class LoteriasPage : ContentPage
{
    public LoteriasPage(LoteriasViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
