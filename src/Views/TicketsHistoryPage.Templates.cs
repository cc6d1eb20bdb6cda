/*
 * Caches the template from root.CreateSaleItemTemplate on first call; every call then creates
 * content from it.
 */
namespace LoteriasApp.Views;

public partial class TicketsHistoryPage
{
    private sealed class SaleItemTemplate
    {
        public TicketsHistoryPage root = null!;
        private DataTemplate? _plantilla;

        public object LoadDataTemplate() => (_plantilla ??= root.CreateSaleItemTemplate()).CreateContent();
    }
}
