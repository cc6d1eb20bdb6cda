using LoteriasApp.Models.Api;

namespace LoteriasApp.ViewModels;

// Fila del cuadre por loteria
public class CuadreDetailView
{
    public string LotteryName { get; set; } = string.Empty;
    public decimal Ventas { get; set; }
    public decimal Comision { get; set; }
    public decimal Premios { get; set; }
    public decimal Balance { get; set; }

    public static CuadreDetailView De(CuadreDetalle d) => new()
    {
        LotteryName = d.LotteryName,
        Ventas = d.Ventas,
        Comision = d.Comision,
        Premios = d.Premios,
        Balance = d.Balance
    };
}
