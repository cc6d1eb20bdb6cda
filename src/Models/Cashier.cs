/*
 * SQLite table rows for cash closing: a close record with its totals and status, per-lottery
 * detail rows, cash movements, a balance table holding only a key, and close dates. Each Id is
 * assigned by SQLite on insert through the PrimaryKey and AutoIncrement attributes.
 */
using LoteriasApp.Models.Enums;
using SQLite;

namespace LoteriasApp.Models;

public class CashierRecord
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public DateTime CloseDate { get; set; }
    public decimal OpeningBalance { get; set; }
    public decimal TotalSales { get; set; }
    public decimal TotalPayments { get; set; }
    public decimal Commission { get; set; }
    public decimal CommissionAmount { get; set; }
    public decimal NetBalance { get; set; }
    public decimal CashTaken { get; set; }
    public decimal ClosingBalance { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// sqlite-net stores enum properties as integers unless told otherwise, so reordering the
    /// CashierRecordStatus values changes what stored rows mean.
    /// </summary>
    public CashierRecordStatus Status { get; set; }
    public DateTime? CancelledDate { get; set; }
    public string? CancellationReason { get; set; }
}

public class CashierRecordDetail
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    /// <summary>
    /// A plain int; no attribute here ties it to a CashierRecord row, so nothing enforces that the
    /// row exists.
    /// </summary>
    public int CashierRecordId { get; set; }
    public int LotteryId { get; set; }
    public decimal TotalSales { get; set; }
    public int TicketsSold { get; set; }
    public decimal TotalPayments { get; set; }
    public int TicketsPaid { get; set; }
}

public class CashierTransaction
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public DateTime TransactionDate { get; set; }
    public bool IsIncome { get; set; }
    public decimal Amount { get; set; }
}

public class CashierBalance
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
}

public class CloseRecord
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public DateTime DateClosed { get; set; }
}
