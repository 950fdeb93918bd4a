/*
 * Describes one packed element: its kind, its name, its payload size in bytes, and the file
 * holding the payload.
 */
using System.Text.Json.Serialization;

namespace UpdateLibrary;

public class UpdateElement
{
    [JsonPropertyName("name")] public string Name;
    [JsonPropertyName("size")] public long Size;
    [JsonPropertyName("path")] public string Path;

    [JsonPropertyName("type")] public EElementType Type { get; set; }
}
