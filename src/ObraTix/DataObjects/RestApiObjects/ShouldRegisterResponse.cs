using System.Text.Json.Serialization;

namespace ObraTix.DataObjects.RestApiObjects
{
    /// <summary>
    /// Represents the response from the shouldregister endpoint.
    /// </summary>
    public class ShouldRegisterResponse
    {
        /// <summary>
        /// Reports whether the account register route should be used instead of login.
        /// </summary>
        [JsonPropertyName("shouldRegister")]
        public bool ShouldRegister { get; set; }
    }
}
