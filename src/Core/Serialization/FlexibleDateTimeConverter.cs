/*
 * Decides on the reader's current token value alone. ReadJson maps every accepted form to a UTC
 * DateTime, while WriteJson passes the value to the writer unchanged, so output keeps the writer's
 * own date format rather than any of the forms read.
 */
using System.Globalization;
using Newtonsoft.Json;

namespace Origin.Client.Core.Serialization;

/// <summary>
/// Reads a timestamp given as ISO 8601 text or as Unix seconds (a number or numeric text) into a
/// UTC <see cref="DateTime"/>; null stays null.
/// </summary>
public class FlexibleDateTimeConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) => objectType == typeof(DateTime) || objectType == typeof(DateTime?);

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // The reader may already have turned ISO text into a DateTime or DateTimeOffset, so those
        // arms come first. ToUniversalTime treats a DateTime of unspecified kind as local time.
        // Text "86400" matches the long arm and becomes one day after the Unix epoch.
        return reader.Value switch
        {
            null => null,
            DateTime date => date.ToUniversalTime(),
            DateTimeOffset offset => offset.UtcDateTime,
            long or double => DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture)).UtcDateTime,
            string text when long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var seconds)
                => DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime,
            string text => DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
            _ => throw new JsonSerializationException($"Cannot read {reader.TokenType} as a date."),
        };
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) => writer.WriteValue(value);
}
