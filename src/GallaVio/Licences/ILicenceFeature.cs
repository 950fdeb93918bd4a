/*
 * Contract for a licence feature, made of one endpoint functionality and the platforms that
 * support it.
 */
using GallaVio.Licences.Enum;
using GallaVio.Shared;
using System.Collections.Generic;

namespace GallaVio.Licences
{
    public interface ILicenceFeature
    {
        EEndpointFunctionality EndpointFunctionality { get; }

        HashSet<EDevicePlatform> SupportedPlatforms { get; }
    }
}
