/*
 * Holds API URL, application, client connection and shared secret strings, each of which stays
 * null until it is set.
 */
namespace GallaVio.Shared.Git
{
    public class BitBucketAttributes
    {
        public string ApiUrl { get; set; }

        public string Application { get; set; }

        public string ClientConnection { get; set; }

        public string SharedSecret { get; set; }
    }
}
