/*
 * Carries a backup plan summary between JSON and code: each property binds to the camel-case key
 * in its JsonPropertyName attribute, and nested NamedRef and PlanEncryptionSettings values carry
 * the referenced items. Name and PlanErrors start with empty values, so a payload without those
 * keys leaves them non-null. Groups, Storage, Schedule and EncryptionSettings have no initializer
 * and stay null when absent.
 */
using ObraTix.DataObjects.SignalR;

namespace ObraTix.DataObjects.SignalR
{
    /// <summary>
    /// Represents a plan summary that provides high-level information about a backup plan.
    /// </summary>
    public class PlanSummary
    {
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public Guid Id { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; } = "";

        [System.Text.Json.Serialization.JsonPropertyName("planType")]
        public EPlanType PlanType { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("backupType")]
        public EBackupType BackupType { get; set; }

        /// <summary>
        /// Status arrives as a plain integer with no enum type, so no code is checked during
        /// deserialization.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("status")]
        public int Status { get; set; }

        /// <summary>
        /// The four date fields are plain long values whose unit and epoch are not fixed here; a
        /// missing key leaves zero.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("lastModificationDate")]
        public long LastModificationDate { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("lastRunDate")]
        public long LastRunDate { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("lastCompletionDate")]
        public long LastCompletionDate { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("nextRunDate")]
        public long NextRunDate { get; set; }

        /// <summary>
        /// PlanErrors elements are typed object, so System.Text.Json fills them with JsonElement
        /// values that callers must read themselves.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("planErrors")]
        public object[] PlanErrors { get; set; } = Array.Empty<object>();

        [System.Text.Json.Serialization.JsonPropertyName("isCorrect")]
        public bool IsCorrect { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("isActive")]
        public bool IsActive { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("deviceChoiceMode")]
        public int DeviceChoiceMode { get; set; }

        /// <summary>
        /// Unlike PlanErrors, Groups has no initializer and is null when its key is missing.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("groups")]
        public List<NamedRef> Groups { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("elementsNumber")]
        public int ElementsNumber { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("storage")]
        public NamedRef Storage { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("schedule")]
        public NamedRef Schedule { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("schemaType")]
        public int SchemaType { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("encryptionSettings")]
        public PlanEncryptionSettings EncryptionSettings { get; set; }
    }
}
