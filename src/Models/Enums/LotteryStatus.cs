namespace LoteriasApp.Models.Enums
{
    /// <summary>
    /// Members are numbered 0 to 3 in order, so reordering changes their integer values.
    /// </summary>
    public enum LotteryStatus
    {
        Open,           // Abierta para venta
        Closed,         // Cerrada
        ResultsPending, // Con resultados pendientes
        ResultsProcessed // Resultados procesados
    }
}
