/*
 * Contract for a licence, giving its id, version stamp, name, platforms, feature containers and
 * licence type. Its out type parameters let a licence built on derived container or feature types
 * stand where the base types are expected.
 */
using GallaVio.Licences.Enum;
using GallaVio.Shared;
using System;
using System.Collections.Generic;

namespace GallaVio.Licences
{
    public interface ILicence<out TLicenceFeatureContainer, out TLicenceFeature>
        where TLicenceFeatureContainer : ILicenceFeatureContainer<TLicenceFeature>
        where TLicenceFeature : ILicenceFeature
    {
        Guid Id { get; }

        string VersionStamp { get; }

        string Name { get; }

        HashSet<EDevicePlatform> Platforms { get; }

        IEnumerable<TLicenceFeatureContainer> Features { get; }

        /// <summary>
        /// LicenceType is the only member here with a setter.
        /// </summary>
        ELicenceType LicenceType { get; set; }
    }
}
