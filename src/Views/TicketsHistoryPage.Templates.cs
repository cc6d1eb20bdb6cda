namespace LoteriasApp.Views;

public partial class TicketsHistoryPage
{
    private sealed class cm
    {
        public TicketsHistoryPage root = null!;
        private DataTemplate? _plantilla;

        public object LoadDataTemplate() => (_plantilla ??= root.CreateSaleItemTemplate()).CreateContent();
    }
}
