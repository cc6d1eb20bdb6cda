using LoteriasApp.Models.Api;

namespace LoteriasApp.Services.Api;

public interface IVendorApiService
{
    /// <summary>
    /// This overload is keyed by ids, while the other one takes the plays grouped per lottery.
    /// </summary>
    List<Mode> LotteryModes(string number, IEnumerable<int> fromIds);

    // Versión que devuelve por cada número del texto la lista de modos/jugadas
    List<Mode> LotteryModes(
        string number,
        IEnumerable<IEnumerable<JugadaDelTipo>> jugadasPorLoteria);
        
    List<Mode> GetAllLotteryModes();
    /// <summary>
    /// The exchange flow works with ModeComb instead of Mode.
    /// </summary>
    List<ModeComb> GetAllLotteryModesComb();

    Task<List<LotteryListDto>?> GetLotteriesDetailsAsync(VendorModel vendor);

    // ✅ Nuevo: versión para intercambios
    Task<List<LotteryListDto>?> GetLotteriesDetailsCombinationAsync(CombinationVendorModel vendor);

    Task<ValidationResponse?> ValidateNumberAddAsync(LotterySaleItem item);

    // ✅ Validación dedicada para intercambios (modo=16/17)
    Task<ValidationResponse?> ValidateLotteryCombAsync(LotteryValidation validation);

    /// <summary>
    /// All network calls here return nullable results, which callers must check.
    /// </summary>
    Task<SaleSaveResponse?> SaveLotterySaleAsync(LotterySales sales);
}
