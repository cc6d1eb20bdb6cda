using LoteriasApp.Models.Api;

namespace LoteriasApp.Services.Api;

// ===============================
// INTERFAZ DEL SERVICIO DE API
// ===============================
public interface ITicketApiService
{
    Task<TicketResponseModel?> GetTicketDetailsAsync(TicketQueryModel model);

    /// <summary>
    /// Cancelling and paying share AnulateTicketModel as the request and AnulateTicketResponse as
    /// the reply.
    /// </summary>
    Task<AnulateTicketResponse?> AnulateTicketAsync(AnulateTicketModel model);
    
    // nuevo para reimpresion.
    Task<AnulateTicketResponse?> SendNotificationAsync(NotificationModel model);
    
    Task<ResultResponse?> GetResultsAsync(ResultModel model);

    /// <summary>
    /// The same CuadreModel request serves both the balance summary and the seller's number list.
    /// </summary>
    Task<CuadreResponse?> GetCuadreResponseAsync(CuadreModel model);

    Task<SellerNumbersResponse?> GetSellerNumbersAsync(CuadreModel model);

    Task<AnulateTicketResponse?> PayTicketAsync(AnulateTicketModel model);
    
    /// <summary>
    /// Obtiene la configuración del período contable abierto (desde_epoch y hasta_epoch de Unix)
    /// </summary>
    Task<(DateTime desde, DateTime hasta)?> GetPeriodoAbiertoAsync();
}
