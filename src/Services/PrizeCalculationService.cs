/*
 * Validates lottery plays and computes prizes from the LotteryMode rules kept in the local SQLite
 * database. Lookups by lottery id load the Lottery and then its mode by ModeId, and fail when
 * either is missing. Numbers are split on commas or hyphens and trimmed, so "05-12-33" and "05,
 * 12, 33" parse the same. Matches are counted by position or by membership. The count then picks
 * Win1 to Win6, which is used as a fixed amount, a multiplier or a percentage of the stake.
 */
using LoteriasApp.Models;
using LoteriasApp.Helpers;

namespace LoteriasApp.Services;

public class PrizeCalculationService : IPrizeCalculationService
{
    private readonly SQLite.SQLiteAsyncConnection _conn;
    private readonly IMessageService _messageService;

    public PrizeCalculationService(IMessageService messageService)
    {
        _conn = DatabaseService.GetConnection();
        _messageService = messageService;
    }

    public async Task<decimal> CalculatePrizeAsync(int lotteryId, string playedNumbers, string winningNumbers, decimal amount)
    {
        var lottery = await _conn.GetAsync<Lottery>(lotteryId);
        if (lottery == null)
            throw new Exception("Lotería no encontrada");

        var mode = await _conn.GetAsync<LotteryMode>(lottery.ModeId);
        if (mode == null)
            throw new Exception("Modo de lotería no encontrado");

        // Only the prize is returned; the match count is dropped.
        var (matches, prize) = await CalculateMatchesAndPrizeAsync(mode, playedNumbers, winningNumbers, amount);
        return prize;
    }

    public async Task<(int matches, decimal prize)> CalculateMatchesAndPrizeAsync(LotteryMode mode, string playedNumbers, string winningNumbers, decimal amount)
    {
        var plays = playedNumbers.Split(new[] { ',', '-' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(n => n.Trim())
            .ToList();

        var winning = winningNumbers.Split(new[] { ',', '-' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(n => n.Trim())
            .ToList();

        // Count limits apply to the played numbers only; the winning list may have any length.
        if (plays.Count < mode.MinNumbers || plays.Count > mode.MaxNumbers)
            throw new Exception($"Cantidad de números inválida. Se requieren entre {mode.MinNumbers} y {mode.MaxNumbers} números.");

        int matches;
        if (mode.RequiresExactOrder)
        {
            // Ordered modes compare position by position: played 05,12,33 against winning 05,33,12
            // gives 1 match.
            matches = plays.Where((n, i) => i < winning.Count && n == winning[i]).Count();
        }
        else
        {
            // Unordered modes count the played numbers found anywhere in the winning list, so the
            // same example gives 3. Comparison is on trimmed strings, so "5" and "05" do not
            // match.
            matches = plays.Count(n => winning.Contains(n));
        }

        // Without partial matches, anything short of every played number pays 0, but the match
        // count is still returned.
        if (!mode.AllowPartialMatches && matches < plays.Count)
        {
            return (matches, 0);
        }

        // An unrecognized calculation type yields a prize of 0.
        decimal prize = mode.CalculationType switch
        {
            Models.Enums.PrizeCalculationType.Fixed => CalculateFixedPrize(mode, matches),
            Models.Enums.PrizeCalculationType.Multiplier => CalculateMultiplierPrize(mode, matches, amount),
            Models.Enums.PrizeCalculationType.Percentage => CalculatePercentagePrize(mode, matches, amount),
            _ => 0
        };

        return (matches, prize);
    }

    private decimal CalculateFixedPrize(LotteryMode mode, int matches)
    {
        // Zero matches, or more than 6, fall to 0.
        return matches switch
        {
            1 => mode.Win1,
            2 => mode.Win2,
            3 => mode.Win3,
            4 => mode.Win4,
            5 => mode.Win5,
            6 => mode.Win6,
            _ => 0
        };
    }

    private decimal CalculateMultiplierPrize(LotteryMode mode, int matches, decimal amount)
    {
        var multiplier = matches switch
        {
            1 => mode.Win1,
            2 => mode.Win2,
            3 => mode.Win3,
            4 => mode.Win4,
            5 => mode.Win5,
            6 => mode.Win6,
            _ => 0
        };

        // Example: 3 matches with Win3 = 50 and a stake of 2 pay 100.
        return amount * multiplier;
    }

    private decimal CalculatePercentagePrize(LotteryMode mode, int matches, decimal amount)
    {
        var percentage = matches switch
        {
            1 => mode.Win1,
            2 => mode.Win2,
            3 => mode.Win3,
            4 => mode.Win4,
            5 => mode.Win5,
            6 => mode.Win6,
            _ => 0
        };

        // Win values are whole percentages: Win2 = 25 on a stake of 40 pays 40 × 0.25 = 10.
        return amount * (percentage / 100);
    }

    public async Task ValidatePlayAsync(int lotteryId, string numbers, decimal amount)
    {
        var lottery = await _conn.GetAsync<Lottery>(lotteryId);
        if (lottery == null)
            throw new Exception("Lotería no encontrada");

        var mode = await _conn.GetAsync<LotteryMode>(lottery.ModeId);
        if (mode == null)
            throw new Exception("Modo de lotería no encontrado");

        // Stake bounds are checked before the numbers, so a bad amount is reported first.
        if (amount < mode.MinBetAmount)
            throw new Exception("El monto mínimo es " + Moneda.Fmt(mode.MinBetAmount, 2));
        if (amount > mode.MaxBetAmount)
            throw new Exception("El monto máximo es " + Moneda.Fmt(mode.MaxBetAmount, 2));

        var numberList = numbers.Split(new[] { ',', '-' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(n => n.Trim())
            .ToList();

        if (numberList.Count < mode.MinNumbers)
            throw new Exception($"Se requieren al menos {mode.MinNumbers} números");
        if (numberList.Count > mode.MaxNumbers)
            throw new Exception($"Se permiten máximo {mode.MaxNumbers} números");

        foreach (var num in numberList)
        {
            // Each entry must parse as an integer from 0 to 99, so "7" and "07" are both accepted.
            if (!int.TryParse(num, out var intNum) || intNum < 0 || intNum > 99)
                throw new Exception($"Número inválido: {num}. Use números entre 00 y 99");
        }

        // Duplicates are judged by integer value, so "7" and "07" count as the same number.
        if (numberList.Select(int.Parse).Distinct().Count() != numberList.Count)
            throw new Exception("No se permiten números duplicados");

        // The tripleta and loto-6 checks apply only when the mode flag is set and exactly 3 or 6
        // numbers are played.
        if (mode.IsTripleta && numberList.Count == 3)
        {
            if (!mode.RequiresThreeNumbers)
                throw new Exception("Este modo no permite jugar tripletas");
        }

        if (mode.IsLoto6 && numberList.Count == 6)
        {
            if (!mode.RequiresSixNumbers)
                throw new Exception("Este modo no permite jugar 6 números");
        }
    }
}
