/*
 * Keeps one registry of background tasks per cluster node, keyed by the node's Id in a
 * process-wide static map filled by Create. StartTaskAsync records a task by its Id and starts it.
 * The lookup methods read the same dictionary under its lock. None of the async methods await
 * anything, so they complete synchronously.
 */
using System.Collections.Concurrent;
using HostDefinition.Cluster;
using NLog;

namespace GarbeTix.TaskManager;

public class TaskMan
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Shared by all instances and guarded by locking on itself.
    /// </summary>
    private static readonly Dictionary<Guid, TaskMan> _managers = [];
    private readonly IClusterNode _node;
    /// <summary>
    /// Holds the Task returned by each RunAsync call; the shown code only adds to it.
    /// </summary>
    private readonly List<Task> _runningTasks = [];
    private readonly Dictionary<Guid, BackgroundTask> _tasks = [];

    /// <summary>
    /// Private, so instances come only from Create, which hands back the same manager for repeated
    /// calls with one node Id.
    /// </summary>
    private TaskMan(IClusterNode node)
    {
        ArgumentNullException.ThrowIfNull(node);
        ArgumentOutOfRangeException.ThrowIfEqual(Guid.Empty, node.Id);
        _node = node;
    }

    public async Task<IEnumerable<BackgroundTask>> GetTasksAsync()
    {
        lock (_tasks)
        {
            // A snapshot, so enumerating it later does not race tasks started meanwhile.
            return _tasks.Values.ToList();
        }
    }

    public async Task<BackgroundTask?> GetTaskAsync(Guid id)
    {
        lock (_tasks)
        {
            return _tasks.TryGetValue(id, out var task) ? task : null;
        }
    }

    /// <summary>
    /// If a task with the same Id is already registered, that instance is returned and nothing new
    /// is started.
    /// </summary>
    public async Task<BackgroundTask?> StartTaskAsync(BackgroundTask task)
    {
        lock (_tasks)
        {
            if (_tasks.TryGetValue(task.Id, out var result))
                return result;

            _logger.Info($"Registering task {task.GetType().Name} {task.Id}");
            _tasks.Add(task.Id, task);
        }

        lock (_runningTasks)
        {
            // RunAsync runs synchronously up to its first await while this lock is held.
            _runningTasks.Add(task.RunAsync());
        }

        return task;
    }

    public static TaskMan Create(IClusterNode node)
    {
        ArgumentNullException.ThrowIfNull(node);
        ArgumentOutOfRangeException.ThrowIfEqual(Guid.Empty, node.Id);
        var nodeId = node.Id;

        lock (_managers)
        {
            if (!_managers.TryGetValue(nodeId, out var manager))
                _managers.TryAdd(nodeId, manager = new TaskMan(node));

            return manager;
        }
    }
}
