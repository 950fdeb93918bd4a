/*
 * Generic contract for a licence package whose six type parameters let an implementation choose
 * its concrete licence, feature and container types in one place. The constraints force each
 * container to agree with what it holds; for example, TLicenceContainer must hold a TLicence built
 * on the same TLicenceFeatureContainer and TLicenceFeature.
 */
using System;
using System.Collections.Generic;

namespace GallaVio.Licences
{
    public interface ILicencePackage<out TLicence, out TLicenceFeature, out TPackageFeature, out TLicenceContainer,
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
        /// Enum resolves to the GallaVio.Licences.Enum namespace, because names from the enclosing
        /// namespace win over System.Enum brought in by the using directive.
        /// </summary>
        Enum.ELicencePackageType PackageType { get; }

        long ValidFrom { get; }

        long ValidTo { get; }

        Guid InfrastructureId { get; }

        bool IsNFR { get; }

        bool IsBlocked { get; }

        long CreationTimestamp { get; }

        long ModificationTimestamp { get; }
    }
}
