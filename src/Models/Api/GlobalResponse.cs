/*
 * Envelope for API replies: an error flag, an optional status, an optional error model and a
 * "data" payload, with a generic subclass that redeclares the payload as T under the same JSON
 * name.
 */
using System.Text.Json.Serialization;

namespace LoteriasApp.Models.Api
{
    public class ErrorModel
    {
        public int code { get; set; }
        public string msg { get; set; } = string.Empty;
    }

    public class GlobalResponse
    {
        [JsonPropertyName("error")]
        public bool Error { get; set; }

        [JsonPropertyName("status")]
        public int? Status { get; set; }

        [JsonPropertyName("objErrorModel")]
        public ErrorModel? ObjErrorModel { get; set; }

        // Alias para el resultado
        [JsonPropertyName("data")]
        [JsonConverter(typeof(DesenvueltoResultadoConverter<object>))]
        public object? Result { get; set; }

        /// <summary>
        /// True only when Error is false and Status is absent or 200; for example, Status 201
        /// counts as not successful.
        /// </summary>
        public bool IsSuccess => !Error && (Status == null || Status == 200);
    }

    public class GlobalResponse<T> : GlobalResponse
    {
        [JsonPropertyName("data")]
        [JsonConverter(typeof(DesenvueltoResultadoConverter))]
        public new T? Result { get; set; }
    }
}
