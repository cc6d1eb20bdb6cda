/*
 * Wraps a set of lottery ticket endpoints on one remote API behind async methods that each
 * serialize the request model to JSON, POST it, and deserialize the reply into a response model.
 * Every call builds a fresh client from the injected factory under the same registered name and
 * shares one static set of case-insensitive deserialization options. Failures are not thrown to
 * callers: HTTP errors and exceptions become text in the response's Error field, built by
 * ApiFailureText. GetPeriodoAbiertoAsync differs: it sends an empty JSON object, reads the reply
 * by hand, and signals any failure with null.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using LoteriasApp.Models.Api;
using Microsoft.Extensions.DependencyInjection;

namespace LoteriasApp.Services.Api
{
    public class TicketApiService : ITicketApiService
    {
        /// <summary>
        /// Supplied by dependency injection; clients are requested per call, so no HttpClient
        /// instance is held by this service.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;

        /// <summary>
        /// Static so every instance reuses one options object and its cached serialization
        /// metadata; case-insensitive matching lets camelCase reply fields fill PascalCase
        /// properties.
        /// </summary>
        private static readonly System.Text.Json.JsonSerializerOptions _jsonOptions =
           new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        public TicketApiService(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }


        /// <summary>
        /// Returns the deserialized reply on a 2xx status; otherwise returns an empty
        /// TicketResponseModel whose only set field is Error.
        /// </summary>
        public async Task<TicketResponseModel> GetTicketDetailsAsync(TicketQueryModel model)
        {
            // Fallback returned on a non-success status or an exception; the success path returns
            // early and never touches it.
            var result = new TicketResponseModel();
            try
            {
                // The name must match a client registration made elsewhere, since that
                // registration is where the relative endpoint path gets its base address.
                var client = _httpClientFactory.CreateClient("ZenraNixApi");
                // Default serializer options are used here, so request property names go out
                // exactly as declared on the model, unlike the case-insensitive options used for
                // replies.
                var json = System.Text.Json.JsonSerializer.Serialize(model);
                var content = new StringContent(json, Encoding.UTF8, "application/json");


                var response = await client.PostAsync("api/Lotteries/MonitoringTickets", content);
                if (response.IsSuccessStatusCode)
                {
                    var jsonRespuesta = await response.Content.ReadAsStringAsync();
                    var respuestaApi = System.Text.Json.JsonSerializer.Deserialize<TicketResponseModel>(jsonRespuesta, _jsonOptions);
                    // A body that deserializes to null, such as the literal "null", is reported as
                    // an unreadable reply rather than as a success.
                    return respuestaApi ?? new TicketResponseModel { Error = "El servidor respondio algo que la app no entendio. Intente de nuevo." };
                }
                // Reached only for a non-success status, because the success branch has already
                // returned.
                result.Error = await ApiFailureText.DeRespuestaAsync(response);
            }
            catch (Exception ex)
            {
               
                // Catches network failures, timeouts and malformed JSON alike, so the caller
                // always gets a response object.
                result.Error = ApiFailureText.DeExcepcion(ex);
            }
            return result;
        }
        /// <summary>
        /// Unlike the query methods, this one also fills msg on failure, with the status code or
        /// the exception message, in addition to Error.
        /// </summary>
        public async Task<AnulateTicketResponse> AnulateTicketAsync(AnulateTicketModel model)
        {
            var result = new AnulateTicketResponse();
            try
            {
                var client = _httpClientFactory.CreateClient("ZenraNixApi");
                var json = System.Text.Json.JsonSerializer.Serialize(model);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await client.PostAsync("api/Lotteries/AnulatedTicket", content);
                if (response.IsSuccessStatusCode)
                {
                    var jsonRespuesta = await response.Content.ReadAsStringAsync();
                    // On success the whole result object is replaced, so any earlier state of
                    // result is discarded.
                    result = System.Text.Json.JsonSerializer.Deserialize<AnulateTicketResponse>(jsonRespuesta, _jsonOptions)
                             ?? new AnulateTicketResponse { Error = "El servidor respondio algo que la app no entendio. Intente de nuevo." };
                }
                else
                {
                    result.Error = await ApiFailureText.DeRespuestaAsync(response);
                    // For example, a 404 reply gives "Error: NotFound", because StatusCode is an
                    // enum formatted by name.
                    result.msg = $"Error: {response.StatusCode}";
                }
            }
            catch (Exception ex)
            {
                result.Error = ApiFailureText.DeExcepcion(ex);
                result.msg = $"Error: {ex.Message}";
            }
            return result;
        }

        /// <summary>
        /// Reuses AnulateTicketResponse as its reply type, and a null deserialization here yields
        /// an empty response with no Error set, so callers cannot tell it apart from a blank
        /// success.
        /// </summary>
        public async Task<AnulateTicketResponse> SendNotificationAsync(NotificationModel model)
        {
            var result = new AnulateTicketResponse();
            try
            {
                var client = _httpClientFactory.CreateClient("ZenraNixApi");
                var json = System.Text.Json.JsonSerializer.Serialize(model);
                var content = new StringContent(json, Encoding.UTF8, "application/json");


                var response = await client.PostAsync("api/Lotteries/SendNotifications", content);
                if (response.IsSuccessStatusCode)
                {
                    var jsonRespuesta = await response.Content.ReadAsStringAsync();
                    result = System.Text.Json.JsonSerializer.Deserialize<AnulateTicketResponse>(jsonRespuesta, _jsonOptions)
                             ?? new AnulateTicketResponse();
                }
                else
                {
                    result.Error = await ApiFailureText.DeRespuestaAsync(response);
                    result.msg = $"Error: {response.StatusCode}";
                }
            }
            catch (Exception ex)
            {
                result.Error = ApiFailureText.DeExcepcion(ex);
                result.msg = $"Error: {ex.Message}";
            }
            return result;
        }

        /// <summary>
        /// Same early-return shape as GetTicketDetailsAsync, posting to the results endpoint.
        /// </summary>
        public async Task<ResultResponse> GetResultsAsync(ResultModel model)
        {
            var result = new ResultResponse();
            try
            {
                var client = _httpClientFactory.CreateClient("ZenraNixApi");
                var json = System.Text.Json.JsonSerializer.Serialize(model);
                var content = new StringContent(json, Encoding.UTF8, "application/json");


                var response = await client.PostAsync("api/Lotteries/GetResults", content);
                if (response.IsSuccessStatusCode)
                {
                    var jsonRespuesta = await response.Content.ReadAsStringAsync();
                    var respuestaApi = System.Text.Json.JsonSerializer.Deserialize<ResultResponse>(jsonRespuesta, _jsonOptions);
                    return respuestaApi ?? new ResultResponse { Error = "El servidor respondio algo que la app no entendio. Intente de nuevo." };
                }
                result.Error = await ApiFailureText.DeRespuestaAsync(response);
            }
            catch (Exception ex)
            {
              
                result.Error = ApiFailureText.DeExcepcion(ex);
            }
            return result;
        }

        /// <summary>
        /// Takes the same CuadreModel as GetCuadreResponseAsync but posts to a different endpoint
        /// and returns seller numbers.
        /// </summary>
        public async Task<SellerNumbersResponse> GetSellerNumbersAsync(CuadreModel model)
        {
            var result = new SellerNumbersResponse();
            try
            {
                var client = _httpClientFactory.CreateClient("ZenraNixApi");
                var json = System.Text.Json.JsonSerializer.Serialize(model);
                var content = new StringContent(json, Encoding.UTF8, "application/json");


                var response = await client.PostAsync("api/Lotteries/GetSellerNumbers", content);
                if (response.IsSuccessStatusCode)
                {
                    var jsonRespuesta = await response.Content.ReadAsStringAsync();
                    var respuestaApi = System.Text.Json.JsonSerializer.Deserialize<SellerNumbersResponse>(jsonRespuesta, _jsonOptions);
                    return respuestaApi ?? new SellerNumbersResponse { Error = "El servidor respondio algo que la app no entendio. Intente de nuevo." };
                }
                result.Error = await ApiFailureText.DeRespuestaAsync(response);
            }
            catch (Exception ex)
            {
                result.Error = ApiFailureText.DeExcepcion(ex);
            }
            return result;
        }

        /// <summary>
        /// Shares the request type with GetSellerNumbersAsync; only the endpoint and reply type
        /// differ.
        /// </summary>
        public async Task<CuadreResponse> GetCuadreResponseAsync(CuadreModel model)
        {
            var result = new CuadreResponse();
            try
            {
                var client = _httpClientFactory.CreateClient("ZenraNixApi");
                var json = System.Text.Json.JsonSerializer.Serialize(model);
                var content = new StringContent(json, Encoding.UTF8, "application/json");


                var response = await client.PostAsync("api/Lotteries/GetCuadreResponse", content);
                if (response.IsSuccessStatusCode)
                {
                    var jsonRespuesta = await response.Content.ReadAsStringAsync();
                    var respuestaApi = System.Text.Json.JsonSerializer.Deserialize<CuadreResponse>(jsonRespuesta, _jsonOptions);
                    return respuestaApi ?? new CuadreResponse { Error = "El servidor respondio algo que la app no entendio. Intente de nuevo." };
                }
                result.Error = await ApiFailureText.DeRespuestaAsync(response);
            }
            catch (Exception ex)
            {
                result.Error = ApiFailureText.DeExcepcion(ex);
            }
            return result;
        }

        /// <summary>
        /// Posts the same AnulateTicketModel as AnulateTicketAsync, so the endpoint alone decides
        /// whether the ticket is voided or paid.
        /// </summary>
        public async Task<AnulateTicketResponse> PayTicketAsync(AnulateTicketModel model)
        {
            var result = new AnulateTicketResponse();
            try
            {
                var client = _httpClientFactory.CreateClient("ZenraNixApi");
                var json = System.Text.Json.JsonSerializer.Serialize(model);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await client.PostAsync("api/Lotteries/PayTicket", content);
                if (response.IsSuccessStatusCode)
                {
                    var jsonRespuesta = await response.Content.ReadAsStringAsync();
                    result = System.Text.Json.JsonSerializer.Deserialize<AnulateTicketResponse>(jsonRespuesta, _jsonOptions)
                             ?? new AnulateTicketResponse { Error = "El servidor respondio algo que la app no entendio. Intente de nuevo." };
                }
                else
                {
                    result.Error = await ApiFailureText.DeRespuestaAsync(response);
                    result.msg = $"Error: {response.StatusCode}";
                }
            }
            catch (Exception ex)
            {
                result.Error = ApiFailureText.DeExcepcion(ex);
                result.msg = $"Error: {ex.Message}";
            }
            return result;
        }

        /// <summary>
        /// Consulta GetDateFromCuadre para saber la fecha del periodo abierto (de cierre a cierre).
        /// Devuelve null si todo el negocio está al día o si el servidor no responde.
        /// </summary>
        public async Task<(DateTime desde, DateTime hasta)?> GetPeriodoAbiertoAsync()
        {
            // Every failure in this block, including missing JSON properties and a non-boolean
            // "success" value, is swallowed by the bare catch and becomes null.
            try
            {
                var client = _httpClientFactory.CreateClient("ZenraNixApi");
                // The endpoint takes no parameters, so a literal empty object is sent instead of a
                // serialized model.
                var content = new StringContent("{}", Encoding.UTF8, "application/json");
                var response = await client.PostAsync("api/Lotteries/GetDateFromCuadre", content);
                // A non-success status gives the same null as a closed period, so callers cannot
                // tell the two cases apart.
                if (!response.IsSuccessStatusCode) return null;

                var json = await response.Content.ReadAsStringAsync();
                // JsonDocument rents pooled buffers, so the using declaration returns them when
                // the method exits.
                using var doc = System.Text.Json.JsonDocument.Parse(json);
                var root = doc.RootElement;
                // Both a missing "success" key and an explicit false return null; if the key holds
                // a non-boolean, GetBoolean throws and the catch returns null.
                if (!root.TryGetProperty("success", out var ok) || !ok.GetBoolean()) return null;

                // GetProperty throws when a key is absent, and that exception is caught below; a
                // JSON null value yields a null string, which TryParseExact rejects.
                var desdeStr = root.GetProperty("fecha_desde").GetString();
                var hastaStr = root.GetProperty("fecha_hasta").GetString();

                // Both dates must parse for a tuple to be returned; if either fails, control falls
                // through to null. The format needs two-digit day, then two-digit month, then
                // four-digit year with slashes, so single-digit parts or month-first strings fail.
                if (DateTime.TryParseExact(desdeStr, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var desde) &&
                    DateTime.TryParseExact(hastaStr, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var hasta))
                    return (desde, hasta);
            }
            catch { }
            // Reached when parsing fails or after the catch.
            return null;
        }
    }
}
