/*
 * Payloads for selling: one play (lottery, mode, number, amount), the same play with user and
 * owner for validation, and a whole sale with its total, commissions and plays. The responses
 * report validation with success and msg. A saved sale comes back with status, msg and a
 * ticketReturn holding the ticket's code, header and footer texts, and its lines.
 */
namespace LoteriasApp.Models.Api;

public class LotterySaleItem
{
    public int LotteryLocalId { get; set; }
    public int LotteryModeId { get; set; }
    public string PlayedNumbers { get; set; } = string.Empty;
    public decimal PlayedAmount { get; set; }
}

/// <summary>
/// Shares the four play fields with LotterySaleItem through inheritance and adds UserId and
/// OwnerId.
/// </summary>
public class LotteryValidation : LotterySaleItem
{
    public string? UserId { get; set; }
    public int OwnerId { get; set; }
}

public class LotterySales
{
    public string? UserId { get; set; }
    public int OwnerId { get; set; }
    public decimal TotalAmount { get; set; }
    /// <summary>
    /// The commission values are whole numbers, unlike the decimal amounts.
    /// </summary>
    public int Comission { get; set; }
    public int ComissionSupervisor { get; set; }
    public List<LotterySaleItem> LotterySaleItems { get; set; } = new();
}

public class ValidationResponse : IApiFailure
{
    public bool success { get; set; }
    public string? msg { get; set; }
    public string Error { get; set; } = string.Empty;
}

public class SaleSaveResponse : IApiFailure
{
    public bool status { get; set; }
    public string? msg { get; set; }
    /// <summary>
    /// Nullable, so a response may come without a ticket.
    /// </summary>
    public TicketReturn? ticketReturn { get; set; }
    public string Error { get; set; } = string.Empty;
}

public class TicketReturn
{
    public string Ticket { get; set; } = string.Empty;
    public string Header1 { get; set; } = string.Empty;
    public string? Header2 { get; set; }
    public string? Tel { get; set; }
    public string Date { get; set; } = string.Empty;
    public List<TicketItem> TicketItems { get; set; } = new();
    public string? Footer1 { get; set; }
    public string? Footer2 { get; set; }
    public string? Footer3 { get; set; }
    public string? Footer4 { get; set; }
}

public class TicketItem
{
    public string? LotteryName { get; set; }
    public string? LotteryCode { get; set; }
    public int LotteryModeId { get; set; }
    public string? ModeCode { get; set; }
    public string ModeName { get; set; } = string.Empty;
    public string? PlayedNumbers { get; set; }
    public decimal PlayedAmount { get; set; }
}
