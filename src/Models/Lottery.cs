/*
 * SQLite table rows for lotteries: the lottery itself, play mode rules and prize tiers, weekly
 * schedules, per-day status and ticket totals, and a log of open and close actions. Several tables
 * hold only an auto-increment key. Rows are linked by plain int columns such as LotteryId and
 * ModeId. The attributes here set no foreign keys, so nothing in the database keeps those links
 * consistent.
 */
using LoteriasApp.Models.Enums;
using SQLite;

namespace LoteriasApp.Models;

public class Lottery
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Each lottery row points to one mode through ModeId.
    /// </summary>
    public int ModeId { get; set; }
    public bool IsActive { get; set; }
}

public class LotteryMode
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public int MinNumbers { get; set; }
    public int MaxNumbers { get; set; }
    public bool RequiresExactOrder { get; set; }
    public bool AllowPartialMatches { get; set; }
    /// <summary>
    /// sqlite-net stores this as an integer, so the numeric values of PrizeCalculationType must
    /// stay stable.
    /// </summary>
    public PrizeCalculationType CalculationType { get; set; }
    /// <summary>
    /// There are six prize tiers, each with a current value and a DefaultWin value of the same
    /// index; nothing here keeps the two sets in step.
    /// </summary>
    public decimal Win1 { get; set; }
    public decimal Win2 { get; set; }
    public decimal Win3 { get; set; }
    public decimal Win4 { get; set; }
    public decimal Win5 { get; set; }
    public decimal Win6 { get; set; }
    public decimal DefaultWin1 { get; set; }
    public decimal DefaultWin2 { get; set; }
    public decimal DefaultWin3 { get; set; }
    public decimal DefaultWin4 { get; set; }
    public decimal DefaultWin5 { get; set; }
    public decimal DefaultWin6 { get; set; }
    public decimal MinBetAmount { get; set; }
    public decimal MaxBetAmount { get; set; }
    public bool IsTripleta { get; set; }
    public bool RequiresThreeNumbers { get; set; }
    public bool IsLoto6 { get; set; }
    public bool RequiresSixNumbers { get; set; }
}

public class LotterySchedule
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public int LotteryId { get; set; }
    /// <summary>
    /// The day is a free string, so matching it against day names depends on the exact text stored.
    /// </summary>
    public string DayOfWeek { get; set; } = string.Empty;
    public bool IsClosed { get; set; }
    /// <summary>
    /// These TimeSpan columns hold times of day; nothing here checks that StartTime comes before
    /// EndTime.
    /// </summary>
    public TimeSpan StartTime { get; set; }
    public TimeSpan EndTime { get; set; }
}

public class LotteryDayStatus
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    /// <summary>
    /// Nothing declares LotteryId and Date unique together, so two status rows for the same lottery
    /// and day can exist.
    /// </summary>
    public int LotteryId { get; set; }
    public DateTime Date { get; set; }
    public LotteryStatus Status { get; set; }
    public DateTime? OpenTime { get; set; }
    public DateTime? CloseTime { get; set; }
    public string? Notes { get; set; }
    public bool AutoClosed { get; set; }
    public bool ManualClose { get; set; }
    public string? WinningNumbers { get; set; }
    public DateTime? LastProcessed { get; set; }
    public int TicketsProcessed { get; set; }
    public int WinningTickets { get; set; }
    public decimal TotalPrizes { get; set; }
}

public class LotteryDayTickets
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public int LotteryId { get; set; }
    public DateTime Date { get; set; }
    public int TotalTickets { get; set; }
    public decimal TotalAmount { get; set; }
    public DateTime LastUpdated { get; set; }
}

public class LotteryClosingLog
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public int LotteryId { get; set; }
    public DateTime Date { get; set; }
    public string Action { get; set; } = string.Empty;
    public bool IsAutomatic { get; set; }
    public string? Notes { get; set; }
    public DateTime ActionTime { get; set; }
}

public class LotteryClosure
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
}

public class LotteryResult
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
}

public class LotterySalesRecord
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
}

public class Restriction
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
}

public class SyncQueueItem
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
}
