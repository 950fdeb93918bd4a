/*
 * Holds relative server route strings for account calls and the hub; AccountInfo contains a {0}
 * format placeholder.
 */
namespace ObraTix
{
    internal static class Endpoints
    {
        public const string ShouldRegister = "/account/shouldregister";
        public const string RegisterAccount = "/account/register";
        public const string LoginToAccount = "/account/login";
        public const string AccountInfo = "/account/info/{0}";

        public const string PanelHub = "/panelHub";
    }
}
