/*
 * Licence types in blocks from 1, 1000 and 2000, where members after each anchor count up by one;
 * for example, VirtualAgentPerSocket is 1003.
 */
namespace GallaVio.Licences.Enum
{
    public enum ELicenceType
    {
        Unknown = 0,
        LocalWorker = 1,
        FeatureWorker,
        CloudWorker,
        EndpointAgent = 1000,
        ServerAgent,
        VirtualAgentPerHost,
        VirtualAgentPerSocket,
        VirtualAgent5VirtualMachines,
        GitProtect = 2000,
        Microsoft365,
        Jira,
        GitProtectPro
    }
}
