/*
 * Repeats every member of ILicencePackage instead of inheriting it, and adds LastVerificationTime.
 * Because it does not derive from ILicencePackage, an implementation fits where ILicencePackage is
 * expected only if it also implements that interface.
 */
using System;
using System.Collections.Generic;

namespace GallaVio.Licences
{
    public interface ILicencePackageV2<out TLicence, out TLicenceFeature, out TPackageFeature, out TLicenceContainer,
        out TLicenceFeatureContainer, out TPackageFeatureContainer>
        where TLicence : ILicence<TLicenceFeatureContainer, TLicenceFeature>
        where TLicenceFeature : ILicenceFeature
        where TPackageFeature : IPackageFeature
        where TLicenceContainer : ILicenceContainer<TLicence, TLicenceFeatureContainer, TLicenceFeature>
        where TLicenceFeatureContainer : ILicenceFeatureContainer<TLicenceFeature>
        where TPackageFeatureContainer : IPackageFeatureContainer<TPackageFeature>
    {
        Guid Id { get; }

        string VersionStamp { get; }

        IEnumerable<TLicenceContainer> Licences { get; }

        IEnumerable<TPackageFeatureContainer> PackageFeatures { get; }

        /// <summary>
        /// Enum here names the GallaVio.Licences.Enum namespace, not System.Enum.
        /// </summary>
        Enum.ELicencePackageType PackageType { get; }

        long ValidFrom { get; }

        long ValidTo { get; }

        Guid InfrastructureId { get; }

        bool IsNFR { get; }

        bool IsBlocked { get; }

        long CreationTimestamp { get; }

        long ModificationTimestamp { get; }

        /// <summary>
        /// This is the only member added beyond ILicencePackage.
        /// </summary>
        long LastVerificationTime { get; }
    }
}
