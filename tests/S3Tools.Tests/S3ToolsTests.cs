/*
 * Runs the built tools as child processes against a local S3-compatible endpoint, then checks
 * their console output and the bucket state they leave. The constructor writes the key file the
 * tools read and resets the server before every fact. Each test shapes buckets through the shared
 * client, calls runTool, which fails on a nonzero exit, and reads the buckets back.
 */
using System.Diagnostics;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Xunit;

namespace S3Tools.Tests;

// Runs each tool as its users run it, against the S3 stand-in (moto) on 127.0.0.1:9000,
// with the keys in /srv/eldalin/.env/zenko.env as the tools read them.
public class S3ToolsTests
{
    /// <summary>
    /// Path-style addressing keeps the bucket name in the URL path, because a bare IP endpoint
    /// cannot carry bucket names as subdomains.
    /// </summary>
    private readonly AmazonS3Client _s3 = new(new BasicAWSCredentials("test-key", "test-secret"),
        new AmazonS3Config { ServiceURL = "http://127.0.0.1:9000", ForcePathStyle = true });

    public S3ToolsTests()
    {
        Directory.CreateDirectory("/srv/eldalin/.env");
        // These are the same keys the client above uses, so the tools act as the same identity as
        // the test.
        File.WriteAllLines("/srv/eldalin/.env/zenko.env",
            ["SCALITY_ACCESS_KEY_ID=test-key", "SCALITY_SECRET_ACCESS_KEY=test-secret"]);
        using var http = new HttpClient();
        // xUnit builds a new instance for each fact, so this reset clears buckets left by earlier
        // tests; .Result blocks because a constructor cannot await.
        http.PostAsync("http://127.0.0.1:9000/moto-api/reset", null).Result.EnsureSuccessStatusCode();
    }

    private static string runTool(string assembly)
    {
        // The tool assembly is looked up next to the test binaries.
        var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, assembly))
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        using var process = Process.Start(info)!;
        var output = process.StandardOutput.ReadToEnd();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        // Both streams go into the failure message, so a failing tool's output is shown.
        Assert.True(process.ExitCode == 0, output + error);
        return output;
    }

    [Fact]
    public async Task PartLeavesEveryBucketWithExactlyItsOneLifecycleRule()
    {
        // Each bucket starts with two rules, one filtered by prefix, so a single rule afterwards
        // shows the tool replaced the configuration rather than adding to it.
        foreach (var name in new[] { "backups", "archive" })
        {
            await _s3.PutBucketAsync(name);
            await _s3.PutLifecycleConfigurationAsync(new PutLifecycleConfigurationRequest
            {
                BucketName = name,
                Configuration = new LifecycleConfiguration
                {
                    Rules =
                    [
                        new LifecycleRule { Id = "old", Status = LifecycleRuleStatus.Enabled, Expiration = new LifecycleRuleExpiration { Days = 30 }, Filter = new LifecycleFilter { LifecycleFilterPredicate = new LifecyclePrefixPredicate { Prefix = "tmp/" } } },
                        new LifecycleRule { Id = "older", Status = LifecycleRuleStatus.Enabled, NoncurrentVersionExpiration = new LifecycleRuleNoncurrentVersionExpiration { NoncurrentDays = 90 }, Filter = new LifecycleFilter() }
                    ]
                }
            });
        }

        var output = runTool("part.dll");

        foreach (var name in new[] { "backups", "archive" })
        {
            Assert.Contains("Correcting configuration of bucket: " + name, output);
            var rules = (await _s3.GetLifecycleConfigurationAsync(name)).Configuration.Rules;
            // Assert.Single fails on zero or several rules and otherwise returns the one rule.
            var rule = Assert.Single(rules);
            Assert.Equal(5, rule.AbortIncompleteMultipartUpload.DaysAfterInitiation);
            Assert.Equal(1, rule.NoncurrentVersionExpiration.NoncurrentDays);
            Assert.True(rule.Expiration.ExpiredObjectDeleteMarker);
        }
        // TrimEnd drops trailing newlines, so the completion message has to be the last text
        // printed.
        Assert.EndsWith("Storage configured", output.TrimEnd());
    }

    [Fact]
    public async Task ObsaNorFindsExpiredDeleteMarkersKeepsLockedVersionsAndAbortsStaleUploads()
    {
        // Object lock with a default retention, as the node's own setup creates its buckets.
        // No lifecycle rule: the lifecycle limit is now, so the delete marker is past it,
        // while the lock's one day keeps every version made just now.
        await _s3.PutBucketAsync(new PutBucketRequest { BucketName = "locked", ObjectLockEnabledForBucket = true });
        await _s3.PutObjectLockConfigurationAsync(new PutObjectLockConfigurationRequest
        {
            BucketName = "locked",
            ObjectLockConfiguration = new ObjectLockConfiguration
            {
                ObjectLockEnabled = ObjectLockEnabled.Enabled,
                Rule = new ObjectLockRule { DefaultRetention = new DefaultRetention { Mode = ObjectLockRetentionMode.Governance, Days = 1 } }
            }
        });
        await _s3.PutObjectAsync(new PutObjectRequest { BucketName = "locked", Key = "a.txt", ContentBody = "one" });
        await _s3.PutObjectAsync(new PutObjectRequest { BucketName = "locked", Key = "a.txt", ContentBody = "two" });
        await _s3.DeleteObjectAsync("locked", "a.txt");
        // The upload is started and never completed, which leaves one incomplete upload for the
        // tool to abort.
        await _s3.InitiateMultipartUploadAsync("locked", "big.bin");
        // Waiting just over a second puts the objects' timestamps before the time the tool runs.
        await Task.Delay(1100);

        var output = runTool("ObsaNor.dll");

        Assert.Contains("Found delete marker object: a.txt", output);
        Assert.Contains("1 delete marker objects found", output);
        // No version is deleted, because the one-day governance retention protects every version.
        Assert.DoesNotContain("Deleting version", output);
        // Three versions remain: the two puts and the delete marker.
        Assert.Equal(3, (await _s3.ListVersionsAsync("locked")).Versions.Count);
        Assert.Contains("Multipart uploads (1) aborted", output);
        Assert.Empty((await _s3.ListMultipartUploadsAsync("locked")).MultipartUploads);
    }

    [Fact]
    public async Task ObsaNorCleansUpAPlainBucketWithoutObjectLockOrNoncurrentExpiration()
    {
        await _s3.PutBucketAsync("plain");
        await _s3.PutLifecycleConfigurationAsync(new PutLifecycleConfigurationRequest
        {
            BucketName = "plain",
            Configuration = new LifecycleConfiguration
            {
                Rules = [new LifecycleRule { Id = "current", Status = LifecycleRuleStatus.Enabled, Expiration = new LifecycleRuleExpiration { Days = 30 }, Filter = new LifecycleFilter() }]
            }
        });

        var output = runTool("ObsaNor.dll");

        // The only rule expires current objects and has no noncurrent expiration, so the lifecycle
        // figure is 0; the bucket has no object lock, so the compliance figure is 0 as well.
        Assert.Contains("Lifecycle policy retention days: 0", output);
        Assert.Contains("Compliance retention days: 0", output);
        // No upload was started here, so none is aborted.
        Assert.Contains("Multipart uploads (0) aborted", output);
    }
}
