/*
 * Extends LicencePackageDTO with a last verification time, a settlement mode, a settled-until time
 * and a free-form configuration map.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using GallaVio.Licences;
using GallaVio.Licences.Enum;

namespace GallaVio.DataTransferObjects
{
    public class LicencePackageDtoV2 : LicencePackageDTO
    {
        [JsonPropertyName("lastVerificationTime")]
        public long LastVerificationTime { get; set; }

        [JsonPropertyName("settlementMode")]
        public ESettlementMode SettlementMode { get; set; }

        [JsonPropertyName("settledUntil")]
        public long SettledUntil { get; set; }

        /// <summary>
        /// Each value is typed object, so System.Text.Json deserializes it as a JsonElement, not as
        /// a concrete CLR type.
        /// </summary>
        [JsonPropertyName("configuration")]
        public Dictionary<string, object> Configuration { get; set; }
    }
}
