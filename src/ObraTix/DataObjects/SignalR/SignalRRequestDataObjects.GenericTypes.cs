using System.Text.Json.Serialization;

namespace ObraTix.DataObjects.SignalR
{
    /// <summary>
    /// Generic paged result structure.
    /// Used for endpoints that support pagination.
    /// </summary>
    /// <typeparam name="T">The type of items in the result</typeparam>
    public class UIPagedResult<T>
    {
        /// <summary>
        /// Paging values are copied from the service as sent, with no range check on CurrentPage
        /// against PageCount.
        /// </summary>
        [JsonPropertyName("currentPage")]
        public int CurrentPage { get; set; }

        [JsonPropertyName("pageCount")]
        public int PageCount { get; set; }

        [JsonPropertyName("totalEntries")]
        public int TotalEntries { get; set; }

        /// <summary>
        /// Null when "result" is missing, because it has no default value.
        /// </summary>
        [JsonPropertyName("result")]
        public IEnumerable<T> Result { get; set; }
    }

    /// <summary>
    /// Represents a GUID argument structure.
    /// </summary>
    public class UIGuidArgument
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }
    }

    /// <summary>
    /// Represents task statuses.
    /// </summary>
    public class TaskStatuses
    {
        /// <summary>
        /// Each field holds a count of tasks that ended in that state.
        /// </summary>
        [JsonPropertyName("success")]
        public int Success { get; set; }
        
        [JsonPropertyName("warning")]
        public int Warning { get; set; }
        
        [JsonPropertyName("fail")]
        public int Fail { get; set; }
        
        [JsonPropertyName("cancel")]
        public int Cancel { get; set; }
    }
}
