/*
 * Pairs one licence with a quantity, and its three type parameters tie the licence to its feature
 * container and feature types.
 */
namespace GallaVio.Licences
{
    public interface ILicenceContainer<out TLicence, out TLicenceFeatureContainer, out TLicenceFeature>
        where TLicence : ILicence<TLicenceFeatureContainer, TLicenceFeature>
        where TLicenceFeatureContainer : ILicenceFeatureContainer<TLicenceFeature>
        where TLicenceFeature : ILicenceFeature
    {
        TLicence Licence { get; }

        int Quantity { get; }
    }
}
