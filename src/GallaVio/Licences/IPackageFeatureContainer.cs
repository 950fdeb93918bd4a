/*
 * Wraps one package feature with a string-to-string parameter map.
 */
using System.Collections.Generic;

namespace GallaVio.Licences
{
    public interface IPackageFeatureContainer<out T>
        where T : IPackageFeature
    {
        T PackageFeature { get; }

        Dictionary<string, string> Parameters { get; }
    }
}
