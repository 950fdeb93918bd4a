using System.Text.Json.Serialization;

namespace ObraTix.DataObjects.SignalR
{
    /// <summary>
    /// Providers count up from BitBucket = 1 by position. Unknown is declared last yet still equals
    /// 0, so its place in the list does not change its value.
    /// </summary>
    public enum EGitDriver
    {
        BitBucket = 1,
        GitHub,
        GitLab,
        GitHubEnterprise,
        BitBucketDC,
        GitLabSelfHosted,
        AzureDevOps,
        AzureDevOpsServer,

        // Always must be last for parse issue
        Unknown = 0
    }
}
