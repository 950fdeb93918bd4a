/*
 * Reads an access key and secret key from a key=value file, builds an S3 client for a fixed
 * endpoint, and lists every bucket. For each bucket it deletes the existing lifecycle
 * configuration and then puts one rule that covers all objects.
 */
using Amazon.S3.Model;
using Amazon.S3.Util;
using Amazon.S3;
using Amazon.Runtime;

//please change it before use
const string zenkoUrl = "http://127.0.0.1:9000";

// Both stay null if no line in the file matches, and the credentials are then built from null.
string? accessKey = null;
string? secretKey = null;

foreach (var line in File.ReadAllLines("/srv/eldalin/.env/zenko.env"))
{
    // Keys must match exactly, and a later matching line overwrites an earlier one.
    var split = line.Split('=');
    if (split[0] == "SCALITY_ACCESS_KEY_ID")
        accessKey = split[1];
    else if (split[0] == "SCALITY_SECRET_ACCESS_KEY")
        secretKey = split[1];
}

var awsCreds = new BasicAWSCredentials(accessKey, secretKey);
// ServiceURL sends all requests to this endpoint instead of a region-derived one.
var amazonS3Config = new AmazonS3Config
{
    ServiceURL = zenkoUrl,
};
var s3Client = new AmazonS3Client(awsCreds, amazonS3Config);

var listBucketsResponse = await s3Client.ListBucketsAsync();

foreach (var bucket in listBucketsResponse.Buckets)
{
    Console.WriteLine("Correcting configuration of bucket: " + bucket.BucketName);
    // Deleting first makes the put below a full replacement of any earlier rules.
    await s3Client.DeleteLifecycleConfigurationAsync(
        bucket.BucketName
    );

    // The empty filter makes this single rule apply to every object in the bucket.
    var putLifecycleConfigurationRequest = new PutLifecycleConfigurationRequest()
    {
        BucketName = bucket.BucketName,
        Configuration = new LifecycleConfiguration
        {
            Rules = new List<LifecycleRule>
                {
                    new()
                    {
                        // Remove failed multipart uploads after 5 days - Scality bug not allow remove or set "0" days.
                        AbortIncompleteMultipartUpload = new LifecycleRuleAbortIncompleteMultipartUpload
                        {
                            DaysAfterInitiation = 5
                        },
                        // Remove noncurrent versions after 1 day - Scality bug not allow remove or set "0" days.
                        NoncurrentVersionExpiration = new LifecycleRuleNoncurrentVersionExpiration
                        {
                            NoncurrentDays = 1
                        },
                        //Remove all deleteMarkers
                        Expiration= new LifecycleRuleExpiration()
                        {
                            ExpiredObjectDeleteMarker= true,
                        },
                        Status = LifecycleRuleStatus.Enabled,
                        Filter = new LifecycleFilter()
                    }
                }
        }
    };

    // An exception here or above ends the loop, so later buckets are left unchanged.
    await s3Client.PutLifecycleConfigurationAsync(putLifecycleConfigurationRequest);
}


// This is reached only if every bucket was processed without an exception.
Console.WriteLine("Storage configured");
