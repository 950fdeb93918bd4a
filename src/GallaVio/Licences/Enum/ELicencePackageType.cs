/*
 * Package types start at 1, so the default value 0 matches no member.
 */
namespace GallaVio.Licences.Enum
{
    public enum ELicencePackageType
    {
        Trial = 1,
        Periodic,
        Subscription,
        Perpetual
    }
}
