/*
 * Names the two Jira backup modes with fixed integer values.
 */
namespace ObraTix.DataObjects.SignalR
{
    public enum EJiraBackupMode
    {
        /// <summary>
        /// Zero makes Granular the default value of an unset field.
        /// </summary>
        Granular = 0,
        DisasterRecovery = 1
    }
}
