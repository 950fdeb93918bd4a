namespace CyriNor.DataObjects.Task
{
    using global::System.Text.Json.Serialization;

    /// <summary>
    /// Represents the full details of a task, including its running and completion status.
    /// </summary>
    public class TaskDetails : TaskSummary
    {
        /// <summary>
        /// Indicates whether the task is currently running.
        /// </summary>
        [JsonPropertyName("isRunning")]
        public bool IsRunning
        {
            // This flag is read independently of IsCompleted. If the property is missing from the
            // JSON, it stays false.
            get; set;
        }

        /// <summary>
        /// Indicates whether the task has completed.
        /// </summary>
        [JsonPropertyName("isCompleted")]
        public bool IsCompleted
        {
            // When both flags are false, the task may be neither started nor finished. Callers
            // should not treat !IsRunning as completion.
            get; set;
        }
    }
}
