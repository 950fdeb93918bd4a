using System.Text.Json;
using System.Text.Json.Serialization;

namespace ObraTix.DataObjects.RestApiObjects
{
    /// <summary>
    /// Represents the response from the account info endpoint; its fields are kept as they came.
    /// </summary>
    public class AccountInfo
    {
        [JsonExtensionData]
        public Dictionary<string, JsonElement> Fields { get; set; } = [];
    }
}
