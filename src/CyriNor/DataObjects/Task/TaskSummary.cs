namespace CyriNor.DataObjects.Task
{
    using global::System.Text.Json.Serialization;

    /// <summary>
    /// Represents a summary of a task with its basic information and progress.
    /// </summary>
    public class TaskSummary
    {
        /// <summary>
        /// Gets or sets the task identifier.
        /// </summary>
        [JsonPropertyName("id")]
        public Guid Id
        {
            // If the JSON omits "id", this stays Guid.Empty. It is not validated here.
            get; set;
        }

        /// <summary>
        /// Gets or sets the progress percentage of the task.
        /// </summary>
        [JsonPropertyName("progress")]
        public short Progress
        {
            // Progress is a short, so any number outside the Int16 range fails deserialization.
            // Nothing here clamps it to 0..100.
            get; set;
        }

        /// <summary>
        /// Gets or sets the name of the task.
        /// </summary>
        [JsonPropertyName("name")]
        public string Name { get; set; } = String.Empty;

        /// <summary>
        /// Gets or sets the description of the task.
        /// </summary>
        [JsonPropertyName("description")]
        public string Description { get; set; } = String.Empty;
    }
}
