/*
 * Names one management functionality and its supported device platforms, under the JSON names
 * managementFunctionality and supportedPlatforms.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using GallaVio.Licences;
using GallaVio.Licences.Enum;
using GallaVio.Shared;

namespace GallaVio.DataTransferObjects
{
    public class LicencePackageFeatureDTO : IPackageFeature
    {
        /// <summary>
        /// With no converter on this property, System.Text.Json writes the enum as its number
        /// unless the options add one; for example, EldalinStorage is written as 5.
        /// </summary>
        [JsonPropertyName("managementFunctionality")]
        public EManagementFunctionality ManagementFunctionality { get; set; }

        [JsonPropertyName("supportedPlatforms")]
        public HashSet<EDevicePlatform> SupportedPlatforms { get; set; } = null!;
    }
}
