/*
 * Builds each detail row from the LoadDataTemplate resource in CloseDayPage's XAML. It loads that
 * XAML once and caches the template in a static field shared by every page instance.
 */
using Microsoft.Maui.Controls.Xaml;

namespace LoteriasApp.Views;

public partial class CloseDayPage
{
    private static DataTemplate? _filaDetalle;

    private object CreateDetailItem()
    {
        _filaDetalle ??= (DataTemplate)new ContentPage().LoadFromXaml(typeof(CloseDayPage)).Resources["LoadDataTemplate"];
        return _filaDetalle.CreateContent();
    }
}
