using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Origin.Client.Core.Serialization;

/// <summary>
/// Reads a value that arrives either as a string or as a JSON object into one string: a string is
/// kept as it is, any other value becomes its compact JSON text.
/// </summary>
public class StringOrObjectAsStringConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) => objectType == typeof(string);

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        var token = JToken.Load(reader);
        return token.Type switch
        {
            JTokenType.Null => null,
            JTokenType.String => token.Value<string>(),
            _ => token.ToString(Formatting.None),
        };
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) => writer.WriteValue(value);
}
