/*
 * Lets System.Text.Json read and write IPAddress properties as plain address text.
 */
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace HostDefinition.Networking.Converters;

public sealed class JsonIPAddressConverter : JsonConverter<IPAddress>
{
    public override IPAddress Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // IPAddress.Parse throws FormatException on text that is not an address, so
        // deserialization fails there.
        return IPAddress.Parse(reader.GetString() ?? string.Empty);
    }

    public override void Write(Utf8JsonWriter writer, IPAddress value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value.ToString());
    }
}
