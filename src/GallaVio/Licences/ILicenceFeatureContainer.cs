/*
 * Wraps one licence feature with a string-to-string parameter map.
 */
using System.Collections.Generic;

namespace GallaVio.Licences
{
    public interface ILicenceFeatureContainer<out T>
        where T : ILicenceFeature
    {
        T LicenceFeature { get; }

        Dictionary<string, string> Parameters { get; }
    }
}
