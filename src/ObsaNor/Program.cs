/*
 * Connects to a local S3-compatible endpoint with keys read from an env file, then cleans up each
 * bucket in turn. For every bucket it turns two retention periods into cutoff dates: one from the
 * first lifecycle rule, the other from the object-lock default retention. It pages through all
 * versions to collect delete markers older than the lifecycle cutoff. For each marker it deletes
 * versions of that key that are no newer than the marker and older than the compliance cutoff.
 * Finally it aborts multipart uploads started more than five days ago.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;

namespace ObsaNor
{
	class Program
	{
		static async Task Main(string[] args)
		{
			var url = "http://127.0.0.1:9000";
			string? accessKeyId = null;
			string? secretAccessKey = null;

			// Lines are split on '=' and only the two key names are matched; other lines are
			// ignored, and a key that never appears leaves its variable null.
			foreach (var line in File.ReadAllLines("/srv/eldalin/.env/zenko.env"))
			{
				var parts = line.Split('=');

				if (parts[0] == "SCALITY_ACCESS_KEY_ID")
				{
					accessKeyId = parts[1];
				}
				else if (parts[0] == "SCALITY_SECRET_ACCESS_KEY")
				{
					secretAccessKey = parts[1];
				}
			}
			var credentials = new BasicAWSCredentials(accessKeyId, secretAccessKey);
			var s3Config = new AmazonS3Config
			{
				ServiceURL = url
			};
			var s3Client = new AmazonS3Client(credentials, s3Config);

			var response = await s3Client.ListBucketsAsync();
			foreach (var bucket in response.Buckets)
			{
				Console.WriteLine("-------------------------------------------------------------------");
				Console.WriteLine("Found bucket: " + bucket.BucketName);

				var bucketLifecyclePolicyResponse = await s3Client.GetLifecycleConfigurationAsync(bucket.BucketName);
				// Only the first lifecycle rule is read. With no rules, or no noncurrent-version
				// expiration in it, retention is 0 days.
				var lifecycleRetentionDays = bucketLifecyclePolicyResponse.Configuration.Rules.FirstOrDefault()?.NoncurrentVersionExpiration?.NoncurrentDays ?? 0;
				Console.WriteLine("Lifecycle policy retention days: " + lifecycleRetentionDays);

				GetObjectLockConfigurationResponse? objectLockConfigResponse = null;
				try
				{
					objectLockConfigResponse = await s3Client.GetObjectLockConfigurationAsync(new GetObjectLockConfigurationRequest { BucketName = bucket.BucketName });
				}
				catch (AmazonS3Exception exception) when (exception.ErrorCode == "ObjectLockConfigurationNotFoundError")
				{
					// A bucket without object lock has no lock retention.
				}
				// Example: 30 retention days gives a cutoff 30 days before now, while 0 days gives
				// the current time, so every older delete marker qualifies.
				var lifecycleLimit = DateTime.UtcNow.AddDays(-lifecycleRetentionDays);
				// With no default retention rule, retention is 0 days.
				var bucketLockRetentionDays = objectLockConfigResponse?.ObjectLockConfiguration?.Rule?.DefaultRetention?.Days ?? 0;
				Console.WriteLine("Compliance retention days: " + bucketLockRetentionDays);
				// Same rule as the lifecycle cutoff, but this one bounds which versions may be
				// deleted.
				var complianceLimit = DateTime.UtcNow.AddDays(-bucketLockRetentionDays);

				var outdatedObjects = new List<S3ObjectVersion>();
				string? startFrom = null;
				string? startForVersion = null;
				var isTruncated = true;
				// The first request has null markers and starts at the beginning; each response's
				// next markers feed the following request until the listing is no longer
				// truncated.
				do
				{
					var versions = await s3Client.ListVersionsAsync(new ListVersionsRequest
					{
						BucketName = bucket.BucketName,
						KeyMarker = startFrom,
						VersionIdMarker = startForVersion
					});

					startFrom = versions.NextKeyMarker;
					startForVersion = versions.NextVersionIdMarker;
					isTruncated = versions.IsTruncated;

					// Only delete markers past the lifecycle cutoff are kept, and they are
					// gathered across all pages before any deletion starts.
					foreach (var outdatedObject in versions.Versions.Where(v => v.LastModified < lifecycleLimit).Where(v => v.IsDeleteMarker).ToList())
					{
						Console.WriteLine($"Found delete marker object: {outdatedObject.Key} ({outdatedObject.LastModified:s}) {outdatedObject.VersionId}");
						outdatedObjects.Add(outdatedObject);
					}
				}
				while (isTruncated);
				Console.WriteLine($"{outdatedObjects.Count} delete marker objects found");

				foreach (var outdatedObject in outdatedObjects)
				{
					Console.WriteLine($"Deleting object {outdatedObject.Key} versions older than ({complianceLimit})");

					// A prefix can also match longer keys that start with the same text, so the
					// exact-key filter below is needed.
					var allObjectVersions = await s3Client.ListVersionsAsync(new ListVersionsRequest
					{
						BucketName = bucket.BucketName,
						Prefix = outdatedObject.Key,
						MaxKeys = 1000
					});

					// The marker itself also passes the filter, since its own timestamp equals the
					// bound. Example: with a marker 40 days old and a 30-day lock, every version
					// up to the marker's time is at least 40 days old and is deleted.
					var objectVersionsToDelete = allObjectVersions.Versions.Where(v => v.Key == outdatedObject.Key).Where(v => v.LastModified <= outdatedObject.LastModified).Where(v => v.LastModified <= complianceLimit).ToList();

					foreach (var objectToDelete in objectVersionsToDelete)
					{
						Console.WriteLine("Deleting version " + objectToDelete.VersionId);
						await s3Client.DeleteObjectAsync(new DeleteObjectRequest
						{
							BucketName = bucket.BucketName,
							Key = outdatedObject.Key,
							VersionId = objectToDelete.VersionId
						});
					}
				}

				Console.WriteLine("Lifecycle cleaned up");

				Console.WriteLine("Aborting obsolete multipart uploads");
				var multipartUploadsResponse = await s3Client.ListMultipartUploadsAsync(bucket.BucketName);
				// An upload qualifies when its start time lies more than five days before the
				// current UTC time.
				var uploads = multipartUploadsResponse.MultipartUploads.Where(u => u.Initiated < DateTime.UtcNow.AddDays(-5)).ToList();
				foreach (var upload in uploads)
				{
					Console.WriteLine($"Aborting multipart upload {upload.Key} ({upload.Initiated:s})");
					await s3Client.AbortMultipartUploadAsync(new AbortMultipartUploadRequest
					{
						BucketName = bucket.BucketName,
						Key = upload.Key,
						UploadId = upload.UploadId
					});
				}
				Console.WriteLine($"Multipart uploads ({uploads.Count}) aborted");
			}
		}
	}
}
