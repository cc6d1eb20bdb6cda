/*
 * A JSON converter, and a factory that builds it for whatever type it is asked for, that accepts a
 * payload either as ordinary JSON or as a string holding JSON.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LoteriasApp.Models.Api;

// Lee "data" como T; si llega como texto que trae JSON adentro, lo desenvuelve.
public class DesenvueltoResultadoConverter<T> : JsonConverter<T>
{
    public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // A string starting with { or [ is parsed as T. If that fails, string and object targets
        // get the raw text, and other types fall through to the normal read of the token.
        if (reader.TokenType == JsonTokenType.String)
        {
            var texto = reader.GetString() ?? string.Empty;
            var t = texto.TrimStart();
            if (t.StartsWith('{') || t.StartsWith('['))
            {
                try { return JsonSerializer.Deserialize<T>(texto, options); }
                catch (JsonException) { }
            }
            if (typeof(T) == typeof(string) || typeof(T) == typeof(object))
                return (T)(object)texto;
        }
        return JsonSerializer.Deserialize<T>(ref reader, options);
    }

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        => JsonSerializer.Serialize(writer, value, options);
}

public class DesenvueltoResultadoConverter : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert) => true;

    public override JsonConverter? CreateConverter(Type typeToConvert, JsonSerializerOptions options)
        => (JsonConverter?)Activator.CreateInstance(typeof(DesenvueltoResultadoConverter<>).MakeGenericType(typeToConvert));
}
