namespace GallaVio.Licences.Enum
{
    /// <summary>
    /// Duplicates Shared.EServiceSettings; keep both in step.
    /// </summary>
    public enum EServiceSettings
    {
        OnlyEldalinCloudStoragesEnabled = 0,
        ReplicationNotEnabled = 1,
        CustomStoragesEnabledForReplication = 2
    }
}
