/*
 * Turns failed HTTP responses and thrown exceptions into Spanish messages for the user. For a
 * response, it prefers a message from the server's own body and falls back to a text chosen by
 * status code.
 */
using System.Net;
using System.Text.Json;

namespace LoteriasApp.Models.Api;

public static class ApiFailureText
{
    public static async Task<string> DeRespuestaAsync(HttpResponseMessage response)
    {
        string body = string.Empty;
        try { body = (await response.Content.ReadAsStringAsync()).Trim(); } catch { }

        if (body.StartsWith('{'))
        {
            try
            {
                using var doc = JsonDocument.Parse(body);
                // Key order decides, not position in the object: msg is taken over message and
                // error, names match case-insensitively, and only non-blank string values count.
                foreach (var nombre in new[] { "msg", "message", "error" })
                    foreach (var p in doc.RootElement.EnumerateObject())
                        if (p.Name.Equals(nombre, StringComparison.OrdinalIgnoreCase) && p.Value.ValueKind == JsonValueKind.String
                            && !string.IsNullOrWhiteSpace(p.Value.GetString()))
                            return p.Value.GetString()!;
            }
            catch (JsonException) { }
        }
        else if (body.Length > 0 && body.Length <= 300 && !body.StartsWith('<'))
            return body;

        // A body that is empty, HTML, longer than 300 characters, or JSON without a usable key
        // reaches this status text. For example, a 502 gives the server-problem message with
        // (502).
        int code = (int)response.StatusCode;
        return response.StatusCode switch
        {
            HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden => "Su sesion vencio. Salga y vuelva a entrar con su PIN.",
            HttpStatusCode.NotFound => "El servidor no tiene esa opcion (404). Avise a su banca.",
            HttpStatusCode.BadRequest => "El servidor rechazo la solicitud. Revise los datos e intente de nuevo.",
            _ when code >= 500 => $"El servidor tuvo un problema ({code}). Intente de nuevo en un momento.",
            _ => $"El servidor respondio con un error ({code}). Intente de nuevo."
        };
    }

    /// <summary>
    /// HttpClient reports its own timeout as TaskCanceledException, which is why that type maps to
    /// the slow-server text.
    /// </summary>
    public static string DeExcepcion(Exception ex) => ex switch
    {
        HttpRequestException => "No se pudo conectar con el servidor. Revise su conexion a internet.",
        TaskCanceledException or TimeoutException => "El servidor tardo demasiado en responder. Intente de nuevo.",
        JsonException => "El servidor respondio algo que la app no entendio. Intente de nuevo.",
        _ => "Ocurrio un error: " + ex.Message
    };
}
