/*
 * Models the JSON envelope the licensing service returns: a success flag, error text and, in the
 * generic form, a typed result.
 */
using System.Text.Json.Serialization;

namespace BrineVo;

public class GenericResponse
{
    [JsonPropertyName("isSuccess")]
    public bool IsSuccess { get; set; }

    [JsonPropertyName("error")]
    public string Error { get; set; }
}

public class GenericResponse<T> : GenericResponse
{
    [JsonPropertyName("result")]
    public T Result { get; set; }

    public GenericResponse()
    {
    }

    public GenericResponse(T data)
    {
        IsSuccess = true;
        Result = data;
    }
}
