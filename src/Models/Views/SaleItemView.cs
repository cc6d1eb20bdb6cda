/*
 * One line of a sale being built: the lottery with its abbreviation and color, the number held
 * both as NumberPlayed and as RawNumber, the amount, and the mode.
 */
namespace LoteriasApp.Models.Views;

public class SaleItemView
{
    public int LotteryId { get; set; }
    public string LotteryAbbreviation { get; set; } = string.Empty;
    public string LotteryColor { get; set; } = string.Empty;
    public string NumberPlayed { get; set; } = string.Empty;
    public string RawNumber { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public int ModeId { get; set; }
    public string ModeName { get; set; } = string.Empty;
}
