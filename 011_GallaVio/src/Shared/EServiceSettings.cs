namespace GallaVio.Shared
{
    /// <summary>
    /// Mirrors Licences.Enum.EServiceSettings with the same values.
    /// </summary>
    public enum EServiceSettings
    {
        OnlyEldalinCloudStoragesEnabled = 0,
        ReplicationNotEnabled = 1,
        CustomStoragesEnabledForReplication = 2
    }
}
