using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace HostDefinition.Networking.Converters;

public sealed class JsonIPEndPointConverter : JsonConverter<IPEndPoint>
{
    public override IPEndPoint? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Text without a port parses with port 0; invalid text throws FormatException.
        return IPEndPoint.Parse(reader.GetString() ?? string.Empty);
    }

    public override void Write(Utf8JsonWriter writer, IPEndPoint value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value.ToString());
    }
}
