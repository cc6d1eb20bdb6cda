namespace LoteriasApp.ViewModels;

// Fila del cuadre por loteria (llega asi del servidor)
public class CuadreDetailView
{
    public string LotteryName { get; set; } = string.Empty;
    public decimal Ventas { get; set; }
    public decimal Comision { get; set; }
    public decimal Premios { get; set; }
    public decimal Balance { get; set; }
}
