/*
 * Builds the settings page and binds its XAML to the given view model.
 */
using LoteriasApp.ViewModels;

namespace LoteriasApp.Views;

public partial class SettingsPage : ContentPage
{
    public SettingsPage(SettingsViewModel vm)
    {
        InitializeComponent();
        // Bindings declared in XAML resolve against this view model.
        BindingContext = vm;
    }
}
