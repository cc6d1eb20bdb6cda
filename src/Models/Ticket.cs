/*
 * SQLite rows for a locally stored ticket and its plays. TicketDetail rows point back to the
 * ticket by TicketId, and the nullable prize, paid and cancelled fields stay null until set.
 */
using LoteriasApp.Models.Enums;
using SQLite;

namespace LoteriasApp.Models;

public class Ticket
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    /// <summary>
    /// UniqueCode is separate from the database Id, and nothing here declares it unique.
    /// </summary>
    public string UniqueCode { get; set; } = string.Empty;
    public DateTime CreatedDate { get; set; }
    public decimal TotalAmount { get; set; }
    public TicketStatus Status { get; set; }
    public decimal? WinningAmount { get; set; }
    public DateTime? PaidDate { get; set; }
    public DateTime? CancelledDate { get; set; }
    public string? CancellationReason { get; set; }
}

public class TicketDetail
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public int TicketId { get; set; }
    public int LotteryId { get; set; }
    public string NumberPlayed { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public bool IsWinner { get; set; }
    public int MatchedNumbers { get; set; }
    public decimal? WinningAmount { get; set; }
}
