/*
 * Reports tasks from the node's task manager, which is obtained for each request through
 * TaskMan.Create. The list shows only running tasks, while the detail view returns any task found
 * by id, including its running and completed flags.
 */
using HostDefinition.Cluster;
using Microsoft.AspNetCore.Mvc;
using GarbeTix.TaskManager;
using CyriNor.DataObjects.Shared;
using CyriNor.DataObjects.Task;

namespace GarbeTix.Controllers;

[ApiController]
[Route("api/v1/task")] 
public class TaskController : ControllerBase
{
    [HttpGet]
    public async Task<ActionResult<GenericResponse<IEnumerable<TaskSummary>>>> GetTasks(IClusterNode node)
    {
        var man = TaskMan.Create(node);
        var tasks = await man.GetTasksAsync();
        
        // Tasks that are not running are filtered out of the summary list.
        return Ok(new GenericResponse<IEnumerable<TaskSummary>>(tasks.Where(t => t.IsRunning).Select(b => new TaskSummary()
        {
            Id = b.Id,
            Name = b.Name,
            Progress = b.Progress,
            Description = b.Description
        })));
    }

    [HttpGet("{id:guid}")]
    public async Task<ActionResult<GenericResponse<TaskDetails>>> GetTaskDetails(IClusterNode node, Guid id)
    {
        var task = await TaskMan.Create(node).GetTaskAsync(id);
        // An unknown id gives a 404 with a GenericResponse error body.
        if (task is null) return NotFound(new GenericResponse(){IsSuccess = false, Error = "Task not found"});
        
        return Ok(new GenericResponse<TaskDetails>(new TaskDetails()
        {
            Id = task.Id,
            Name = task.Name,
            Progress = task.Progress,
            Description = task.Description,
            IsRunning = task.IsRunning,
            IsCompleted = task.IsCompleted,
        }));
    }
}
