using LoteriasApp.ViewModels;

namespace LoteriasApp.Views
{
    public partial class TicketsHistoryPage : ContentPage
    {
        public TicketsHistoryPage(TicketsHistoryViewModel vm)
        {
            InitializeComponent();
            BindingContext = vm;
        }
    }
}
