/*
 * Contract for a package feature, made of one management functionality and the platforms that
 * support it.
 */
using GallaVio.Licences.Enum;
using GallaVio.Shared;
using System.Collections.Generic;

namespace GallaVio.Licences
{
    public interface IPackageFeature
    {
        EManagementFunctionality ManagementFunctionality { get; }

        HashSet<EDevicePlatform> SupportedPlatforms { get; }
    }
}
