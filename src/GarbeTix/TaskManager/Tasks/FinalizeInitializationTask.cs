/*
 * Background task that completes a node's first-time setup. It reads S3 credentials from a JSON
 * file and starts the service named "eldalin-storage". It waits until that service answers HTTP on
 * local port 9000. It then makes sure an "eldalin" bucket exists with object lock and lifecycle
 * rules, writes an initialization marker file, and reboots the node. Any exception propagates to
 * BackgroundTask.RunAsync, which records it as the task's failure.
 */
using System.Text.Json;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using HostDefinition.Cluster;
using HostDefinition.Services;
using NLog;

namespace GarbeTix.TaskManager.Tasks;

public class FinalizeInitializationTask : BackgroundTask
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private readonly IClusterNode _node;

    public FinalizeInitializationTask(IClusterNode node)
    {
        ArgumentNullException.ThrowIfNull(node);
        _node = node;
        Name = "Finalize initialization";
    }

    protected override async Task runAsync()
    {
        // The inner block scopes the stream, so the configuration file is closed before the
        // service work starts.
        var s3AccessKeyId = string.Empty;
        var s3SecretAccessKey = string.Empty;
        {
            await using var s3ConfigurationStream = File.OpenRead("/srv/eldalin/.s3_configuration");
            var s3ConfigurationFile =
                await JsonSerializer.DeserializeAsync<S3ConfigurationFile>(s3ConfigurationStream);

            // A null result or missing fields fall back to empty strings. Those are then rejected
            // by the whitespace check below.
            s3AccessKeyId = s3ConfigurationFile?.AccessKeyId ?? string.Empty;
            s3SecretAccessKey = s3ConfigurationFile?.SecretAccessKey ?? string.Empty;
        }

        if (string.IsNullOrWhiteSpace(s3AccessKeyId) || string.IsNullOrWhiteSpace(s3SecretAccessKey))
            throw new Exception("Unable to read S3 configuration");

        Service? storageService = null;
        // Every service is scanned. If several share the name, the last one wins.
        await foreach (var service in _node.ServiceManager.GetServicesAsync())
            if (service.Name == "eldalin-storage")
                storageService = service;

        if (storageService is null) throw new Exception("Storage service not found");

        await _node.ServiceManager.StartServiceAsync(storageService.Id);

        Progress = 90;

        // The S3 calls below need the endpoint to answer first.
        await ensureStorageServiceIsResponsive();

        await createAndVerifyS3Bucket(s3AccessKeyId, s3SecretAccessKey);

        Progress = 95;

        {
            // The empty marker is written only after the bucket is verified, and it is closed
            // before the reboot.
            await using var initializationMarkFileStream = File.Create("/srv/eldalin/.initialized");
            _logger.Info("Initialization mark file created");
        }

        await _node.RebootAsync();
    }

    /// <summary>
    /// Makes at most 30 passes with no delay between them. Each pass lists buckets and creates
    /// "eldalin" if it is absent, so the next pass verifies it. For example, pass 1 creates the
    /// bucket, pass 2 finds it and sets the flag, and `continue` then ends the loop. Exceptions
    /// from the listing or the creation are not caught here.
    /// </summary>
    private async Task createAndVerifyS3Bucket(string s3AccessKeyId, string s3SecretAccessKey)
    {
        var credentials = new BasicAWSCredentials(s3AccessKeyId, s3SecretAccessKey);
        var s3Config = new AmazonS3Config { ServiceURL = "http://127.0.0.1:9000" };
        var s3 = new AmazonS3Client(credentials, s3Config);

        var isBucketAvailable = false;
        var retryCount = 30;
        while (!isBucketAvailable && retryCount-- > 0 && !_node.CancellationToken.IsCancellationRequested)
        {
            var response = await s3.ListBucketsAsync(_node.CancellationToken);
            if (response.Buckets is not null && response.Buckets.Any(b => b.BucketName == "eldalin"))
            {
                _logger.Info("Bucket 'eldalin' already exists");
                isBucketAvailable = true;
                continue;
            }

            await createAndConfigureS3Bucket(s3, "eldalin");
        }

        // Checked before the availability flag, so a cancelled node yields
        // OperationCanceledException rather than the generic error.
        _node.CancellationToken.ThrowIfCancellationRequested();
        if (!isBucketAvailable)
            throw new Exception("Unable to create or configure S3 bucket");
    }

    /// <summary>
    /// Allows up to 30 failed probes, each followed by a wait of up to 10 s. That is roughly 300 s
    /// plus request time. A 403 Forbidden counts as ready, as do success codes.
    /// </summary>
    private async Task ensureStorageServiceIsResponsive()
    {
        using var http = new HttpClient();

        var retryCount = 30;
        var isReady = false;
        while (!isReady && retryCount > 0 && !_node.CancellationToken.IsCancellationRequested)
        {
            try
            {
                var response = await http.GetAsync("http://127.0.0.1:9000", _node.CancellationToken);
                isReady = response.IsSuccessStatusCode ||
                          response.StatusCode == System.Net.HttpStatusCode.Forbidden;
            }
            catch
            {
                // ignored
            }

            if (!isReady)
            {
                retryCount--;
                // Blocks the thread, but returns early once the node's cancellation is signalled.
                _node.CancellationToken.WaitHandle.WaitOne(10000);
            }
        }

        _node.CancellationToken.ThrowIfCancellationRequested();
        if (!isReady)
            throw new TimeoutException("Storage service HTTP endpoint is not responding");
    }

    /// <summary>
    /// Object lock is requested at creation, with a default Governance retention of 7 days. The
    /// lifecycle rule has an empty filter, so it covers every object. It aborts multipart uploads
    /// left incomplete after 5 days, expires noncurrent versions after 1 day, and removes expired
    /// delete markers. None of these calls pass a cancellation token.
    /// </summary>
    private static async Task createAndConfigureS3Bucket(AmazonS3Client s3, string bucketName)
    {
        _logger.Info("Creating bucket " + bucketName);
        var putResponse = await s3.PutBucketAsync(new PutBucketRequest
        {
            BucketName = bucketName,
            ObjectLockEnabledForBucket = true
        });

        _logger.Info("Bucket created with ARN: " + putResponse.BucketArn);

        await s3.PutObjectLockConfigurationAsync(new PutObjectLockConfigurationRequest
        {
            BucketName = bucketName,
            ObjectLockConfiguration = new ObjectLockConfiguration
            {
                ObjectLockEnabled = ObjectLockEnabled.Enabled,
                Rule = new ObjectLockRule
                {
                    DefaultRetention = new DefaultRetention
                    {
                        Mode = ObjectLockRetentionMode.Governance,
                        Days = 7
                    }
                }
            }
        });

        await s3.PutLifecycleConfigurationAsync(new PutLifecycleConfigurationRequest
        {
            BucketName = bucketName,
            Configuration = new LifecycleConfiguration
            {
                Rules =
                [
                    new LifecycleRule
                    {
                        AbortIncompleteMultipartUpload = new LifecycleRuleAbortIncompleteMultipartUpload
                        {
                            DaysAfterInitiation = 5
                        },
                        NoncurrentVersionExpiration = new LifecycleRuleNoncurrentVersionExpiration
                        {
                            NoncurrentDays = 1
                        },
                        Expiration = new LifecycleRuleExpiration
                        {
                            ExpiredObjectDeleteMarker = true
                        },
                        Status = LifecycleRuleStatus.Enabled,
                        Filter = new LifecycleFilter()
                    }
                ]
            }
        });
    }
}
