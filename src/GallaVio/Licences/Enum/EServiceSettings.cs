/*
 * Names a service's storage and replication setting, with fixed numbers 0 to 2.
 */
namespace GallaVio.Licences.Enum
{
    public enum EServiceSettings
    {
        OnlyEldalinCloudStoragesEnabled = 0,
        ReplicationNotEnabled = 1,
        CustomStoragesEnabledForReplication = 2
    }
}
