/*
 * Names one endpoint functionality and the device platforms it supports, under the JSON names
 * endpointFunctionality and supportedPlatforms.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using GallaVio.Licences;
using GallaVio.Licences.Enum;
using GallaVio.Shared;

namespace GallaVio.DataTransferObjects
{
    public class LicenceFeatureDTO : ILicenceFeature
    {
        [JsonPropertyName("endpointFunctionality")]
        public EEndpointFunctionality EndpointFunctionality { get; set; }

        /// <summary>
        /// As a HashSet this keeps each platform at most once, so duplicates in incoming JSON
        /// collapse into one entry.
        /// </summary>
        [JsonPropertyName("supportedPlatforms")]
        public HashSet<EDevicePlatform> SupportedPlatforms { get; set; } = null!;
    }
}
