namespace DravoTec.Helpers
{
    public class Constants
    {
        /// <summary>
        /// Name of the environment variable to read, not a URL.
        /// </summary>
        public const string EnvironmentDefaultApiUrl = "ELDALIN_UNIFIED_PROTECTION_API_URL";
        /// <summary>
        /// Used when the variable is unset. App treats any other URL as a remote agent.
        /// </summary>
        public const string ApiUrl = "http://localhost:5000";
        public const string DefaultConnectivityTestEndpoint = "1.1.1.1";
        public const string EnvironmentConnectivityTestEndpoint = "ELDALIN_DEFAULT_TEST_ADDRESS";
        /// <summary>
        /// The address the node pings to test connectivity; the environment variable overrides the default.
        /// </summary>
        public static string ConnectivityTestEndpoint =>
            System.Environment.GetEnvironmentVariable(EnvironmentConnectivityTestEndpoint) ?? DefaultConnectivityTestEndpoint;
    }
}
