/*
 * Collects the app version, API route strings and claim type names. Each route is built from
 * EndpointRoot, so EndpointNetwork is "api/v1/network", and changing EndpointVersion moves every
 * route at once.
 */
namespace CyriNor.Helpers;

public static class Constants
{
    public const string CyriNorVersion = "0.1.0";
    //endpoint paths
    public const string EndpointBase = "api";
    public const string EndpointVersion = "v1";
    public const string EndpointRoot = EndpointBase + "/" + EndpointVersion;
    public const string EndpointIdentity = EndpointRoot + "/identity";
    public const string EndpointNetwork = EndpointRoot + "/network";
    public const string EndpointStorage = EndpointRoot + "/storage";
    public const string EndpointCluster = EndpointRoot + "/cluster";
    public const string EndpointTask = EndpointRoot + "/task";
    public const string EndpointSetup = EndpointRoot + "/setup";
    public const string EndpointService = EndpointRoot + "/service";
    /// <summary>
    /// The claim types share this prefix, so ClaimUserId is the prefix followed by "/userId".
    /// </summary>
    public const string ClaimNamespacePrefix = "xup.eldalin.com/claims";
    public const string ClaimUserId = ClaimNamespacePrefix + "/userId";
    public const string ClaimUsername = ClaimNamespacePrefix + "/username";
    public const string ClaimName = ClaimNamespacePrefix + "/name";
    /// <summary>
    /// Declared after the claims, but built from EndpointRoot like the other routes.
    /// </summary>
    public const string EndpointTape = EndpointRoot + "/tape";

}
