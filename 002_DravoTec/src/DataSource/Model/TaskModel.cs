using ReactiveUI;

namespace DravoTec.DataSource.Model;

/// <summary>
/// Represents a task with its details, including identifier, name, description, progress and status information.
/// </summary>
public class TaskModel : ReactiveObject
{
    /// <summary>
    /// Plain auto-properties raise no change notifications, so bindings do not see later updates
    /// from the task monitor.
    /// </summary>
    public Guid    Id          { get; set; }
    public string  Name        { get; set; } = string.Empty;
    public string  Description { get; set; } = string.Empty;
    public short   Progress    { get; set; }
    public bool    IsRunning   { get; set; }
    public bool    IsCompleted { get; set; }
}
