namespace CyriNor.Helpers
{
    using System.Net;
    using System.Text.Json;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Custom JSON converter for handling IP address serialization in JSON.
    /// </summary>
    public class JsonIPSerializationConverter : JsonConverter<IPAddress>
    {
        /// <summary>
        /// Reads an IP address from JSON.
        /// </summary>
        /// <param name="reader">The JSON reader.</param>
        /// <param name="typeToConvert">The type to convert.</param>
        /// <param name="options">The serializer options.</param>
        /// <returns>The parsed IP address.</returns>
        public override IPAddress? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // A JSON null or a missing string becomes an empty string here, and IPAddress.Parse
            // throws FormatException on it. So a null address fails deserialization instead of
            // producing a null IPAddress.
            return IPAddress.Parse(reader.GetString() ?? String.Empty);
        }

        /// <summary>
        /// Writes an IP address to JSON.
        /// </summary>
        /// <param name="writer">The JSON writer.</param>
        /// <param name="value">The IP address to write.</param>
        /// <param name="options">The serializer options.</param>
        public override void Write(Utf8JsonWriter writer, IPAddress value, JsonSerializerOptions options)
        {
            // ToString gives the usual textual form: dotted quad for IPv4 and the compressed colon
            // form for IPv6. Read parses both back.
            writer.WriteStringValue(value.ToString());
        }
    }
}
