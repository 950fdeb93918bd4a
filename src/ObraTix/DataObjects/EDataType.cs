/*
 * Lists data kinds with fixed numeric values; an unset value reads as Unknown.
 */
using System.Text.Json.Serialization;
using GallaVio.Shared;

namespace ObraTix.DataObjects
{
    public enum EDataType
    {
        Unknown = 0,
        Signal = 1,
        Request = 2,
        Response = 3,
        Stream = 4
    }


}
