/*
 * Git drivers, where BitBucket = 1 makes GitHub through GitLabSelfHosted 2 to 6, and 7 and 8 stay
 * unassigned before RawGit = 9.
 */
namespace GallaVio.DataTransferObjects.Enums
{
    public enum EGitDriver
    {
        Unknown = 0,
        BitBucket = 1,
        GitHub,
        GitLab,
        GitHubEnterprise,
        BitBucketDC,
        GitLabSelfHosted,
        RawGit = 9
    }
}
