using System.Text.Json.Serialization;

namespace ObraTix.DataObjects.SignalR
{
    /// <summary>
    /// Implicit values run from GitHubApp = 1 to OAuth2 = 3. Append new methods after OAuth2 to
    /// keep existing numbers stable.
    /// </summary>
    public enum EGitCloudAuthorizationMethod
    {
        /// <summary>
        /// undefined value - use only for debugging or default value
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Using GitHub App
        /// </summary>
        GitHubApp,

        /// <summary>
        /// Using PAT
        /// </summary>
        PAT,

        /// <summary>
        /// Using OAuth2
        /// </summary>
        OAuth2
    }
}
