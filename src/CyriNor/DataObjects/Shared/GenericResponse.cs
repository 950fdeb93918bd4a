/*
 * Base response shape: a success flag and an error text; Error has no initializer, so it is null
 * until set.
 */
using System.Text.Json.Serialization;

namespace CyriNor.DataObjects.Shared;

public class GenericResponse
{
    [JsonPropertyName("success")]
    public bool IsSuccess { get; set; }

    [JsonPropertyName("error")]
    public string Error { get; set; }
}
