/*
 * Base for a one-shot background job. RunAsync guards against a second start, calls the subclass's
 * runAsync, and turns the outcome into Progress and Description. A task can run at most once,
 * whether it succeeds or fails.
 */
using NLog;

namespace GarbeTix.TaskManager;

public abstract class BackgroundTask
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    private short _progress;
    public Guid Id { get; } = Guid.NewGuid();
    public string Name { get; protected set; } = string.Empty;
    public string Description { get; protected set; } = string.Empty;
    public bool IsRunning { get; private set; }
    public bool IsCompleted { get; private set; }

    public short Progress
    {
        get => _progress;
        // Subclasses may report progress only within 0 to 100. For example, 101 throws
        // ArgumentOutOfRangeException.
        protected set
        {
            ArgumentOutOfRangeException.ThrowIfGreaterThan(value, 100);
            ArgumentOutOfRangeException.ThrowIfLessThan(value, 0);
            _progress = value;
        }
    }

    public async Task RunAsync()
    {
        // The check and the set happen under one lock, so two concurrent callers cannot both start
        // the task. A completed or running task throws instead.
        lock (this)
        {
            ArgumentOutOfRangeException.ThrowIfEqual(IsCompleted, true);
            ArgumentOutOfRangeException.ThrowIfEqual(IsRunning, true);

            IsRunning = true;
        }

        try
        {
            _logger.Info($"Starting task {GetType().Name} {Name}");
            await runAsync();
            _logger.Info($"Task {GetType().Name} {Name} completed");
            Progress = 100;
        }
        catch (Exception e)
        {
            Progress = 0;
            Description = e.Message;
            _logger.Error(e, "Task " + Name + " failed");
        }

        // Runs after both success and failure, which is what keeps the task from being restarted.
        lock (this)
        {
            IsCompleted = true;
            IsRunning = false;
        }
    }

    protected abstract Task runAsync();
}
