/*
 * Holds one task's values for binding; every property except Id raises a change notification only
 * when its value actually changes, so a bound view updates in place.
 */
using ReactiveUI;

namespace DravoTec.DataSource.Model;

/// <summary>
/// Represents a task with its details, including identifier, name, description, progress and status information.
/// </summary>
public class TaskModel : ReactiveObject
{
    /// <summary>
    /// Name and description start empty rather than null, so bindings read an empty string before
    /// any value arrives.
    /// </summary>
    private string _name = string.Empty;
    private string _description = string.Empty;
    private short _progress;
    private bool _isRunning;
    private bool _isCompleted;

    /// <summary>
    /// Id raises no change notification, so changing it later does not update bindings.
    /// </summary>
    public Guid    Id          { get; set; }
    public string  Name        { get => _name; set => this.RaiseAndSetIfChanged(ref _name, value); }
    public string  Description { get => _description; set => this.RaiseAndSetIfChanged(ref _description, value); }
    public short   Progress    { get => _progress; set => this.RaiseAndSetIfChanged(ref _progress, value); }
    public bool    IsRunning   { get => _isRunning; set => this.RaiseAndSetIfChanged(ref _isRunning, value); }
    public bool    IsCompleted { get => _isCompleted; set => this.RaiseAndSetIfChanged(ref _isCompleted, value); }
}
