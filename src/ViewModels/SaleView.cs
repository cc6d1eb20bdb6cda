/*
 * Wraps a sold ticket for the history list and exposes its code, formatted date, amounts and
 * status as display text and color.
 */
using LoteriasApp.Models.Api;
using LoteriasApp.Models.Enums;

namespace LoteriasApp.ViewModels;

// Fila del historial: un ticket vendido
public class SaleView
{
    public SaleView(LotterySaleData venta) => Venta = venta;

    public LotterySaleData Venta { get; }
    public TicketStatus Estado => (TicketStatus)Venta.Status;
    public string TicketCode => Venta.Ticket;
    public string DateFormatted => Venta.CreatedDate.ToString("dd/MM/yyyy hh:mm tt");
    public decimal TotalAmount => Venta.TotalAmount;
    public decimal Prize => Venta.PrizeAmount;
    public bool IsWinner => Prize > 0;

    public string StatusText => Estado switch
    {
        TicketStatus.Active => "ACTIVO",
        TicketStatus.Winner => "GANADOR",
        TicketStatus.Loser => "PERDEDOR",
        TicketStatus.Paid => "PAGADO",
        TicketStatus.Cancelled => "ANULADO",
        _ => "CERRADO"
    };

    /// <summary>
    /// Loser and any unlisted status share the grey fallback color, though StatusText gives Loser
    /// its own label; the colors are hex strings read by Color.FromArgb.
    /// </summary>
    public Color StatusColor => Color.FromArgb(Estado switch
    {
        TicketStatus.Active => "#388E3C",
        TicketStatus.Winner => "#F9A825",
        TicketStatus.Paid => "#1976D2",
        TicketStatus.Cancelled => "#D32F2F",
        _ => "#757575"
    });
}
