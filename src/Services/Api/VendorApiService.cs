/*
 * Wraps the lottery backend's HTTP endpoints for a vendor and works out which play modes a number
 * can be sold under. Mode lookup is local: one overload intersects the modes reported per lottery,
 * and the other maps digit count and lottery kind onto a fixed table matching GetAllLotteryModes.
 * Each network method creates the named client from the factory, posts JSON and reads the reply
 * with one shared case-insensitive option set. The lottery list calls turn failures into
 * InvalidOperationException, while the validation and sale calls put failures into the returned
 * object's msg and Error fields.
 */
using LoteriasApp.Models.Api;
using System.Net.Http.Json;

namespace LoteriasApp.Services.Api;

public class VendorApiService : IVendorApiService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IAuthSessionService _authSession;
    public VendorApiService(IHttpClientFactory httpClientFactory, IAuthSessionService authSession)
    {
        _httpClientFactory = httpClientFactory;
        _authSession = authSession;

    }

    /// <summary>
    /// Returns the modes that every selected lottery offers for a number of this length, in the
    /// order and with the entries of the first lottery's list.
    /// </summary>
    public List<Mode> LotteryModes(string number, IEnumerable<IEnumerable<JugadaDelTipo>> jugadasPorLoteria)
    {
        // Null outer or inner sequences become empty, and lotteries with no plays are dropped, so
        // they put no limit on the intersection.
        var muestras = (jugadasPorLoteria ?? Enumerable.Empty<IEnumerable<JugadaDelTipo>>())
            .Select(x => (x ?? Enumerable.Empty<JugadaDelTipo>()).ToList())
            .Where(x => x.Count > 0)
            .ToList();
        if (muestras.Count == 0)
            return new List<Mode>();

        // A null number counts as zero digits.
        int digitos = (number ?? string.Empty).Length;

        var muestrasPorDigitos = muestras
            .Select(js => js.Where(j => j.PlayedDigits == digitos).ToList())
            .ToList();

        // If any remaining lottery has no play for this digit count, no mode can be common, so the
        // result is empty.
        if (muestrasPorDigitos.Any(c => c.Count == 0))
            return new List<Mode>();

        // Starts from the first lottery's ModeIds and narrows them by each later lottery. Example:
        // for "12", with lottery A holding modes {1,4} and lottery B holding {1}, the result is
        // {1}.
        var comunes = muestrasPorDigitos.Skip(1).Aggregate(
            muestrasPorDigitos[0].Select(j => j.ModeId).ToHashSet(),
            (acc, c) => { acc.IntersectWith(c.Select(j => j.ModeId)); return acc; });

        // Duplicate ModeIds in the first list are kept, since this filters entries rather than
        // distinct ids.
        return muestrasPorDigitos[0]
            .Where(j => comunes.Contains(j.ModeId))
            .Select(j => new Mode { ModeId = j.ModeId, Name = j.Name, ModeCode = j.ModeCode })
            .ToList();
    }

    /// <summary>
    /// Picks modes from a fixed table, using the number's length and whether the chosen lotteries
    /// are of the id-2 kind or another kind.
    /// </summary>
    public List<Mode> LotteryModes(string number, IEnumerable<int> fromIds)
    {
        var opciones = new List<Mode>();
        var ids = fromIds.ToList();
        // An empty id list leaves both flags false, so any length other than 6 yields no modes.
        bool esBorlette = ids.Any(IsBorlette);
        bool esRoulette = ids.Any(f => !IsBorlette(f));

        // A six-digit number always gets Tripleta, whatever lotteries are chosen, even when both
        // kinds are mixed.
        if (number.Length == 6)
        {
            opciones.Add(new Mode { ModeId = 3, Name = "Tripleta", ModeCode = "Tr" });
            return opciones;
        }

        // Mixing both kinds yields no shared mode for other lengths.
        if (esBorlette && esRoulette)
            return opciones;

        // Example: ids [1,3] with "1234" gives Pale and Super Pale; a 3-digit number gives nothing
        // here.
        if (esRoulette)
        {
            if (number.Length == 2)
            {
                opciones.Add(new Mode { ModeId = 1, Name = "Quiniela", ModeCode = "Qu" });
            }
            else if (number.Length == 4)
            {
                opciones.Add(new Mode { ModeId = 2, Name = "Pale", ModeCode = "Pa" });
                opciones.Add(new Mode { ModeId = 8, Name = "Super Pale", ModeCode = "SP" });
            }
        }
        else if (esBorlette)
        {
            // Example: id [2] with "123" gives Loto 3; "1234" gives Loto 4 and Mariage.
            if (number.Length == 2)
            {
                opciones.Add(new Mode { ModeId = 4, Name = "Borlette", ModeCode = "Bo" });
            }
            else if (number.Length == 3)
            {
                opciones.Add(new Mode { ModeId = 5, Name = "Loto 3", ModeCode = "L3" });
            }
            else if (number.Length == 4)
            {
                opciones.Add(new Mode { ModeId = 6, Name = "Loto 4", ModeCode = "L4" });
                opciones.Add(new Mode { ModeId = 7, Name = "Mariage", ModeCode = "Ma" });
            }
        }

        return opciones;
    }
    private static bool IsBorlette(int fromId) => fromId == 2;

    /// <summary>
    /// The full catalog of eight modes. The ids, names and codes must stay the same as the literals
    /// in LotteryModes. A new list is built on each call, so callers may change it.
    /// </summary>
    public List<Mode> GetAllLotteryModes()
    {
        return new List<Mode>
        {
            new Mode { ModeId = 1, Name = "Quiniela", ModeCode = "Qu" },
            new Mode { ModeId = 2, Name = "Pale", ModeCode = "Pa"  },
            new Mode { ModeId = 3, Name = "Tripleta", ModeCode = "Tr" },
            new Mode { ModeId = 4, Name = "Borlette", ModeCode = "Bo" },
            new Mode { ModeId = 5, Name = "Loto 3", ModeCode = "L3" },
            new Mode { ModeId = 6, Name = "Loto 4", ModeCode = "L4" },
            new Mode { ModeId = 7, Name = "Mariage", ModeCode = "Ma" },
            new Mode { ModeId = 8, Name = "Super Pale", ModeCode = "SP"  },
        };
    }

    /// <summary>
    /// Only modes 1 to 3, each starting with Available false for the caller to set.
    /// </summary>
    public List<ModeComb> GetAllLotteryModesComb()
    {
        return new List<ModeComb>
        {
            new ModeComb { ModeId = 1, Name = "Quiniela", ModeCode = "Qu" , Available = false},
            new ModeComb { ModeId = 2, Name = "Pale", ModeCode = "Pa", Available = false },
            new ModeComb { ModeId = 3, Name = "Tripleta", ModeCode = "Tr", Available = false },
        };
    }

    /// <summary>
    /// Used only to read responses; request bodies are serialized with default options.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions _jsonOptions =
        new() { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// Posts the vendor and returns its lottery list. An empty body that deserializes to null gives
    /// an empty list.
    /// </summary>
    public async Task<List<LotteryListDto>> GetLotteriesDetailsAsync(VendorModel vendor)
    {
        string? error = null;
        try
        {
            var client = _httpClientFactory.CreateClient("ZenraNixApi");

            var content = new StringContent(
                System.Text.Json.JsonSerializer.Serialize(vendor),
                System.Text.Encoding.UTF8,
                "application/json"
            );
            var response = await client.PostAsync("api/Lotteries/GetLotteries", content);

            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                return System.Text.Json.JsonSerializer.Deserialize<List<LotteryListDto>>(json, _jsonOptions)
                       ?? new List<LotteryListDto>();
            }
            // On a non-success status the failure text is built from the response. A blank text
            // falls through to an empty list instead of an exception.
            error = await ApiFailureText.DeRespuestaAsync(response);
        }
        catch (Exception ex)
        {
            error = ApiFailureText.DeExcepcion(ex);
        }
        // The throw is outside the try, so it is not caught and converted again; any exception
        // from inside the try, including network errors, ends here as InvalidOperationException.
        if (!string.IsNullOrWhiteSpace(error)) throw new InvalidOperationException(error);
        return new List<LotteryListDto>();
    }
    /// <summary>
    /// Same endpoint and success path as GetLotteriesDetailsAsync, but a rejection is read from the
    /// body's msg property.
    /// </summary>
    public async Task<List<LotteryListDto>> GetLotteriesDetailsCombinationAsync(CombinationVendorModel vendor)
    {
        string? rechazo = null;
        try
        {
            var client = _httpClientFactory.CreateClient("ZenraNixApi");

            var content = new StringContent(
                System.Text.Json.JsonSerializer.Serialize(vendor),
                System.Text.Encoding.UTF8,
                "application/json"
            );
            var response = await client.PostAsync("api/Lotteries/GetLotteries", content);

            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                return System.Text.Json.JsonSerializer.Deserialize<List<LotteryListDto>>(json, _jsonOptions)
                       ?? new List<LotteryListDto>();
            }

            var body = await response.Content.ReadAsStringAsync();
            // When the body is not JSON or has no msg, rechazo stays null and the caller gets an
            // empty list without an error.
            rechazo = LeerMsg(body);
        }
        catch (Exception ex) { rechazo = ApiFailureText.DeExcepcion(ex); }

        if (!string.IsNullOrWhiteSpace(rechazo)) throw new InvalidOperationException(rechazo);
        return new List<LotteryListDto>();
    }

    /// <summary>
    /// Returns null when parsing fails, when msg is absent, or when GetString throws because msg is
    /// not a string or null.
    /// </summary>
    private static string? LeerMsg(string json)
    {
        try
        {
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            return doc.RootElement.TryGetProperty("msg", out var m) ? m.GetString() : null;
        }
        catch { return null; }
    }


    /// <summary>
    /// Builds a validation request from the sale item plus the session's user and owner ids, and
    /// never throws.
    /// </summary>
    public async Task<ValidationResponse> ValidateNumberAddAsync(LotterySaleItem item)
    {
        // This failure default is what the caller gets when the server answers success with a body
        // that deserializes to null.
        ValidationResponse result = new ValidationResponse { success = false, msg = "No se pudo validar la jugada. Intente de nuevo." };

        try
        {
            // The session lookups run inside the try, so their failures reach the general catch.
            var validation = new LotteryValidation
            {
                UserId = await _authSession.GetUserIdAsync(),
                OwnerId = await _authSession.GetOwnerIdAsync(),
                LotteryLocalId = item.LotteryLocalId,
                LotteryModeId = item.LotteryModeId,
                PlayedNumbers = item.PlayedNumbers,
                PlayedAmount = item.PlayedAmount
            };
            var client = _httpClientFactory.CreateClient("ZenraNixApi");
            var content = new StringContent(
                System.Text.Json.JsonSerializer.Serialize(validation),
                System.Text.Encoding.UTF8,
                "application/json"
            );
            var response = await client.PostAsync("api/Lotteries/ValidateNumberAdd", content);

            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                var respuesta = System.Text.Json.JsonSerializer.Deserialize<ValidationResponse>(json, _jsonOptions);
                if (respuesta != null)
                    result = respuesta;
            }
            else
            {
                // Error keeps the detailed server text, while msg carries a short message with the
                // status code.
                result.Error = await ApiFailureText.DeRespuestaAsync(response);
                result.msg = $"Error del servidor al validar: {response.StatusCode}";
            }
        }
        catch (HttpRequestException)
        {
            result.Error = "No se pudo conectar con el servidor. Revise su conexion a internet.";
            result.msg = "No se pudo conectar con el servidor para validar la jugada.";
        }
        catch (Exception ex)
        {
            result.Error = ApiFailureText.DeExcepcion(ex);
            result.msg = "Error de validacion: " + ex.Message;
        }

        return result;
    }

    /// <summary>
    /// Sends a prepared validation to the same endpoint as ValidateNumberAddAsync.
    /// </summary>
    public async Task<ValidationResponse> ValidateLotteryCombAsync(LotteryValidation validation)
    {

        // On a non-success status this fresh object is returned unchanged, with no msg set.
        var result = new ValidationResponse();
        try
        {
            var client = _httpClientFactory.CreateClient("ZenraNixApi");
            var content = new StringContent(
                System.Text.Json.JsonSerializer.Serialize(validation),
                System.Text.Encoding.UTF8,
                "application/json"
            );
            var response = await client.PostAsync("api/Lotteries/ValidateNumberAdd", content);

            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                result = System.Text.Json.JsonSerializer.Deserialize<ValidationResponse>(json, _jsonOptions) ?? new ValidationResponse();
            }
        }
        catch (Exception ex)
        {
            result.success = false;
            result.msg = "Error: " + ex.Message;

        }
        return result;

    }

    /// <summary>
    /// Posts the sales batch. Like ValidateNumberAddAsync, it reports every failure through Error
    /// and msg instead of throwing.
    /// </summary>
    public async Task<SaleSaveResponse> SaveLotterySaleAsync(LotterySales sales)
    {
        var result = new SaleSaveResponse();

        try
        {
            var client = _httpClientFactory.CreateClient("ZenraNixApi");
            var content = new StringContent(
                System.Text.Json.JsonSerializer.Serialize(sales),
                System.Text.Encoding.UTF8,
                "application/json"
            );

            var response = await client.PostAsync("api/Lotteries/SaveSales", content);

            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                // A successful reply replaces the result wholesale, so no client-side field
                // survives.
                result = System.Text.Json.JsonSerializer.Deserialize<SaleSaveResponse>(json, _jsonOptions)
                         ?? new SaleSaveResponse();
            }
            else
            {
                result.Error = await ApiFailureText.DeRespuestaAsync(response);
                result.msg = $"Error del servidor: {response.StatusCode}";
            }
        }
        catch (HttpRequestException)
        {
            result.Error = "No se pudo conectar con el servidor. Revise su conexion a internet.";
            result.msg = "No se pudo conectar con el servidor.";
        }
        catch (Exception ex)
        {
            result.Error = ApiFailureText.DeExcepcion(ex);
            result.msg = "Error: " + ex.Message;
        }

        return result;
    }
}
