/*
 * Shapes for querying sold tickets, reading them back with their plays and prizes, cancelling one,
 * and a notification payload that holds only the ticket code.
 */
namespace LoteriasApp.Models.Api;

public class TicketQueryModel
{
    public string? UserRequestId { get; set; }
    public int OwnerId { get; set; }
    // "dd/MM/yyyy"; vacio = cualquier dia. dateEnd vacio = solo ese dia
    public string date { get; set; } = string.Empty;
    public string dateEnd { get; set; } = string.Empty;
    public string Ticket { get; set; } = string.Empty;
    public string? UserFilter { get; set; }
    // 0 = todos
    public int Status { get; set; }
}

public class TicketResponseModel : IApiFailure
{
    public List<LotterySaleData> Sales { get; set; } = new();
    public string Error { get; set; } = string.Empty;
}

public class LotterySaleData
{
    public string Ticket { get; set; } = string.Empty;
    public string? CreatedBy { get; set; }
    public DateTime CreatedDate { get; set; }
    public decimal TotalAmount { get; set; }
    /// <summary>
    /// PrizeAmount is kept at ticket level here and again per play in LotterySaleItemData.
    /// </summary>
    public decimal PrizeAmount { get; set; }
    // valor de LoteriasApp.Models.Enums.TicketStatus
    public int Status { get; set; }
    public List<LotterySaleItemData> LotterySaleItems { get; set; } = new();
}

/// <summary>
/// Extends the sale play with its prize and with the lottery and mode it belongs to. LotteryLocal
/// and LotteryMode are nullable, so a row may arrive without them.
/// </summary>
public class LotterySaleItemData : LotterySaleItem
{
    public decimal PrizeAmount { get; set; }
    public string? Loteria { get; set; }
    public LotteryListDto? LotteryLocal { get; set; }
    public Mode? LotteryMode { get; set; }
}

public class AnulateTicketModel
{
    public string Ticket { get; set; } = string.Empty;
    public string? Reason { get; set; }
}

public class AnulateTicketResponse : IApiFailure
{
    public bool success { get; set; }
    public string? msg { get; set; }
    /// <summary>
    /// A decimal amount is returned with the cancellation result, next to success and msg.
    /// </summary>
    public decimal amount { get; set; }
    public string Error { get; set; } = string.Empty;
}

public class NotificationModel
{
    public string Ticket { get; set; } = string.Empty;
}
