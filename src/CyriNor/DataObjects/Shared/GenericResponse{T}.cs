/*
 * Adds a typed result. The data constructor sets IsSuccess to true, while the parameterless one
 * leaves it false.
 */
using System.Text.Json.Serialization;

namespace CyriNor.DataObjects.Shared;

public class GenericResponse<T> : GenericResponse
{
    [JsonPropertyName("result")]
    public T Result { get; set; }

    /// <summary>
    /// Parameterless constructor that System.Text.Json can use when reading a response.
    /// </summary>
    public GenericResponse()
    {
    }

    public GenericResponse(T data)
    {
        IsSuccess = true;
        Result = data;
    }
}
