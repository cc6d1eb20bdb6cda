/*
 * Declares prize computation by lottery id or by mode, the latter returning the match count with
 * the prize, plus validation of a play.
 */
using LoteriasApp.Models;
using System.Threading.Tasks;

namespace LoteriasApp.Services
{
    public interface IPrizeCalculationService
    {
        Task<decimal> CalculatePrizeAsync(int lotteryId, string playedNumbers, string winningNumbers, decimal amount);
        Task<(int matches, decimal prize)> CalculateMatchesAndPrizeAsync(
            LotteryMode mode,
            string playedNumbers, 
            string winningNumbers, 
            decimal amount);
        Task ValidatePlayAsync(int lotteryId, string numbers, decimal amount);
    }
}
