using System.Diagnostics.CodeAnalysis;
using System.Collections.ObjectModel;
using ReactiveUI;
using Avalonia.Threading;
using CyriNor;
using CyriNor.DataObjects.Task;
using DravoTec.DataSource.Model;
using DynamicData;

namespace DravoTec.DataSource;

/// <summary>
/// Represents a container for managing and monitoring tasks. The TaskContext class provides functionality
/// for retrieving, updating, and monitoring tasks from a connected system, enabling applications to stay
/// synchronized with the current state of tasks in real time.
/// </summary>
/// <remarks>
/// The TaskContext class periodically polls the connected system to track tasks and provides features for synchronizing task data,
/// retrieving task details, and observing changes through a bindable collection of task models. It supports
/// asynchronous task monitoring and cancellation, allowing for efficient and responsive management of long-running
/// operations.
/// </remarks>
public class TaskContext : ReactiveObject
{
    /// <summary>
    /// Client used for every poll; the constructor rejects null, so the loop never checks it again.
    /// </summary>
    private readonly EldalinUnifiedProtectionClient _api;
    private readonly CancellationToken _cancellationToken;
    private readonly Task _monitor;
    
    /// <summary>
    /// Wait in milliseconds when the appliance reports no tasks, and also the back-off after a
    /// failed poll.
    /// </summary>
    private const int WaitIntervalNoTasks = 10000;
    /// <summary>
    /// Wait in milliseconds while tasks exist, so progress refreshes about once a second.
    /// </summary>
    private const int WaitIntervalWithTasks = 1000;
    
    /// <summary>
    /// Collection of tasks reflecting their current state in the process; updates in real time as tasks change.
    /// </summary>
    public ObservableCollection<TaskModel> Tasks { get; } = [];

    /// <summary>
    /// Constructor for the TaskContext class. Initializes a new instance of the TaskContext class with
    /// the required API client and an optional cancellation token.
    /// </summary>
    public TaskContext(EldalinUnifiedProtectionClient api, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(api);
        this._api = api;
        this._cancellationToken = cancellationToken;
        // The loop starts at construction; a token already cancelled means it never runs.
        _monitor = Task.Run(monitor, cancellationToken);
    }
    
    /// <summary>
    /// Monitors ongoing tasks by periodically fetching the current task list, synchronizing it with known tasks, and updating task details as needed. Terminates when cancellation is requested.
    /// </summary>
    [SuppressMessage("csharpsquid", "S2589")]
    private async Task monitor()
    {
        while (!_cancellationToken.IsCancellationRequested)
        {
            try
            {
                // A null task list from the API is treated as empty, so every known task is
                // removed as completed.
                var tasks = (await _api.GetTasksAsync()) is { } t ? t.ToArray() : [];
                // Known ids are snapshotted on the UI thread because Tasks is only touched there.
                var knownTasks = await getKnownTaskIds();
                await synchronizeTasks(tasks, knownTasks);
                // Details are fetched after synchronizing, so newly added models exist when their
                // details arrive.
                await updateTaskDetails(tasks);
                // Blocks a thread-pool thread rather than awaiting; cancellation wakes it early
                // and the loop condition then exits.
                _cancellationToken.WaitHandle.WaitOne(tasks.Length == 0 ? WaitIntervalNoTasks : WaitIntervalWithTasks);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception)
            {
                // After any other failure the loop waits the longer interval and retries;
                // cancellation during this delay throws out of the method.
                await Task.Delay(WaitIntervalNoTasks, _cancellationToken);
            }
        }
    }
    
    /// <summary>
    /// Retrieves the set of task identifiers currently known in the task collection.
    /// </summary>
    private async Task<HashSet<Guid>> getKnownTaskIds()
    {
        var knownTasks = new HashSet<Guid>();
        // The ids are copied inside the UI-thread call so the enumeration cannot race with changes
        // to Tasks.
        await Dispatcher.UIThread.InvokeAsync(() => Tasks.Select(t => t.Id).ToList().ForEach(t => knownTasks.Add(t)));
        return knownTasks;
    }

    /// <summary>
    /// Synchronizes the local task collection by adding missing tasks and removing completed tasks based on the provided data.
    /// </summary>
    private async Task synchronizeTasks(TaskSummary[] tasks, HashSet<Guid> knownTasks)
    {
        var missingTasks = tasks.Where(t => !knownTasks.Contains(t.Id)).ToArray();
        // A known id missing from the latest poll counts as completed and is dropped, whatever its
        // last state.
        var completedTasks = knownTasks.Except(tasks.Select(t => t.Id)).ToArray();

        // The UI thread is entered only when there is something to change.
        if (missingTasks.Length > 0 || completedTasks.Length > 0)
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                if (missingTasks.Length > 0)
                {
                    // New models start with summary values only; IsRunning and IsCompleted stay
                    // false until details are applied.
                    Tasks.AddRange(missingTasks.Select(t => new TaskModel
                    {
                        Id = t.Id,
                        Name = t.Name,
                        Description = t.Description,
                        Progress = t.Progress
                    }));
                }

                if (completedTasks.Length > 0)
                    Tasks.Remove(Tasks.Where(t => completedTasks.Contains(t.Id)).ToArray());
            });
        }
    }
    
    /// <summary>
    /// Updates the details of each active task in the collection by fetching the latest status asynchronously.
    /// </summary>
    private async Task updateTaskDetails(TaskSummary[] tasks)
    {
        foreach (var task in tasks)
        {
            var details = await _api.GetTaskDetailsAsync(task.Id);
            // A null detail response leaves the model as it was for this round.
            if (details != null)
            {
                await updateTaskModel(task.Id, details);
            }
        }
    }

    /// <summary>
    /// Updates the model with the latest details of a task identified by its ID.
    /// </summary>
    private async Task updateTaskModel(Guid taskId, TaskDetails details)
    {
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            var taskModel = Tasks.FirstOrDefault(model => model.Id == taskId);
            // The task may have been removed between synchronizing and this update; then nothing
            // is done.
            if (taskModel is null)
                return;

            taskModel.Name        = details.Name;
            taskModel.Description = details.Description;
            taskModel.IsCompleted = details.IsCompleted;
            taskModel.IsRunning   = details.IsRunning;
            taskModel.Progress    = details.Progress;
        });
    }
}
