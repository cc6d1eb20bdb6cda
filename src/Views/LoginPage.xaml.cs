/*
 * Builds the login page's XAML controls, then binds them to the supplied view model.
 */
using LoteriasApp.ViewModels;

namespace LoteriasApp.Views;

public partial class LoginPage : ContentPage
{
	public LoginPage(LoginViewModel viewModel)
	{
		InitializeComponent();
		BindingContext = viewModel;
	}
}
