using System.Text.Json;
using System.Text.Json.Serialization;

namespace GallaVio.DataTransferObjects
{
    /// <summary>
    /// The cloud account as the licensing server returns it; its fields are kept as they came, so
    /// the account can be handed on unchanged.
    /// </summary>
    public class CloudAccountInfoDTO
    {
        [JsonExtensionData]
        public Dictionary<string, JsonElement> Fields { get; set; } = [];
    }
}
