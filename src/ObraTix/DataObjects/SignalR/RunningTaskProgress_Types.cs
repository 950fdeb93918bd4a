/*
 * Models the progress payload for a running task: RunningTaskProgress ties a device id to one
 * RunningTaskProgressProgress, which holds byte counters, phase and step values, and loosely typed
 * resource, warning and error collections. Every collection and string in the progress type except
 * CustomString starts initialized. Deserializing a payload that omits those keys therefore leaves
 * them empty rather than null, while a key sent as an explicit null still sets null.
 */
using System.Text.Json.Serialization;

namespace ObraTix.DataObjects.SignalR
{
    /// <summary>
    /// Represents progress information for a running task as returned from the management service.
    /// </summary>
    public class RunningTaskProgress
    {
        [JsonPropertyName("deviceId")]
        public Guid DeviceId { get; set; }

        /// <summary>
        /// Progress has no initializer, so it is null when the key is absent.
        /// </summary>
        [JsonPropertyName("progress")]
        public RunningTaskProgressProgress Progress { get; set; }
    }

    /// <summary>
    /// Represents the progress details of a running task.
    /// </summary>
    public class RunningTaskProgressProgress
    {
        /// <summary>
        /// Byte counters are long, so sizes past about 2 GiB do not overflow.
        /// </summary>
        [JsonPropertyName("bytesToRead")]
        public long BytesToRead { get; set; }

        [JsonPropertyName("bytesRead")]
        public long BytesRead { get; set; }

        [JsonPropertyName("backupCopyTakenDataSize")]
        public long BackupCopyTakenDataSize { get; set; }

        [JsonPropertyName("customString")]
        public string CustomString { get; set; }

        [JsonPropertyName("warningsCount")]
        public int WarningsCount { get; set; }

        [JsonPropertyName("taskCopyType")]
        public int TaskCopyType { get; set; }

        [JsonPropertyName("isWaitingForSourceData")]
        public bool IsWaitingForSourceData { get; set; }

        /// <summary>
        /// Phase and step appear both as bare integers here and as text in PhaseName and StepName
        /// further down; nothing in this type ties the two together.
        /// </summary>
        [JsonPropertyName("phaseValue")]
        public int PhaseValue { get; set; }

        [JsonPropertyName("stepValue")]
        public int StepValue { get; set; }

        [JsonPropertyName("timeElapsed")]
        public int TimeElapsed { get; set; }

        [JsonPropertyName("isThrottled")]
        public bool IsThrottled { get; set; }

        [JsonPropertyName("phase")]
        public int Phase { get; set; }

        /// <summary>
        /// Values in these dictionaries are typed object, so System.Text.Json stores each one as a
        /// JsonElement that needs explicit reading.
        /// </summary>
        [JsonPropertyName("totalResources")]
        public Dictionary<string, object> TotalResources { get; set; } = new Dictionary<string, object>();

        [JsonPropertyName("newResources")]
        public Dictionary<string, object> NewResources { get; set; } = new Dictionary<string, object>();

        [JsonPropertyName("modifiedResources")]
        public Dictionary<string, object> ModifiedResources { get; set; } = new Dictionary<string, object>();

        [JsonPropertyName("unchangedResources")]
        public Dictionary<string, object> UnchangedResources { get; set; } = new Dictionary<string, object>();

        [JsonPropertyName("deletedResources")]
        public Dictionary<string, object> DeletedResources { get; set; } = new Dictionary<string, object>();

        [JsonPropertyName("errorResources")]
        public Dictionary<string, object> ErrorResources { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Warnings and Errors hold untyped entries; WarningsCount above is a separate field and is
        /// not derived from the length of this list.
        /// </summary>
        [JsonPropertyName("warnings")]
        public List<object> Warnings { get; set; } = new List<object>();

        [JsonPropertyName("errors")]
        public List<object> Errors { get; set; } = new List<object>();

        [JsonPropertyName("throttlingInfo")]
        public Dictionary<string, object> ThrottlingInfo { get; set; } = new Dictionary<string, object>();

        [JsonPropertyName("details")]
        public Dictionary<string, object> Details { get; set; } = new Dictionary<string, object>();

        [JsonPropertyName("phaseName")]
        public string PhaseName { get; set; } = string.Empty;

        [JsonPropertyName("stepName")]
        public string StepName { get; set; } = string.Empty;

        [JsonPropertyName("phaseOrder")]
        public List<object> PhaseOrder { get; set; } = new List<object>();
    }
}
