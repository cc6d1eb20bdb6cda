/*
 * Declares the per-day lottery lifecycle: getting or creating each lottery's status for a date,
 * opening and closing it manually or automatically, recording winning numbers, processing results,
 * estimating a potential prize and reading day ticket statistics.
 */
using LoteriasApp.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LoteriasApp.Services
{
    public interface ILotteryService
    {
        Task<List<LotteryDayStatus>> GetLotteryStatusesAsync(DateTime date);
        Task<bool> OpenLotteryAsync(int lotteryId, string? notes = null);
        /// <summary>
        /// isAutomatic defaults to false, so a call that omits it closes the lottery as a manual
        /// close.
        /// </summary>
        Task<bool> CloseLotteryAsync(int lotteryId, bool isAutomatic = false, string? notes = null);
        Task<bool> SetWinningNumbersAsync(int lotteryId, string numbers, string? notes = null);
        Task<bool> ProcessResultsAsync(int lotteryId);
        Task<decimal> GetPotentialPrizeAsync(int lotteryId, string numbers, decimal amount);
        Task ProcessAutoClosuresAsync();

        Task CheckAutoOpeningsAsync();
        Task<LotteryDayStatus> GetOrCreateLotteryStatusAsync(Lottery lottery, LotterySchedule schedule, DateTime selectedDate);
        Task<LotteryDayTickets> GetDayStatsAsync(int lotteryId, DateTime date);
    }
}
