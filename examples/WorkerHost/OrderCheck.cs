/*
 * Decides an order's external task: reads the integer variable amount, logs it with the task key,
 * business key and instance id, and returns the single variable approved.
 */
using Microsoft.Extensions.Logging;
using SELBEVAN.Workflow.Extensions;
using SELBEVAN.Workflow.Models;
using SELBEVAN.Workflow.TaskWorker.Interfaces;

namespace WorkerHost;

/// <summary>
/// Handles the external tasks of topic "OrderCheck": approves orders up to 100.
/// </summary>
public class OrderCheck(ILogger<OrderCheck> logger) : IExternalTaskHandler
{
    public Task<Dictionary<string, object>> Handle(string taskKey, ProcessInstanceData processInstance)
    {
        var amount = processInstance.GetVariableByName<int>("amount");
        logger.LogInformation("Task {TaskKey} of order {BusinessKey} (instance {Id}): amount {Amount}",
            taskKey, processInstance.BusinessKey, processInstance.Id, amount);

        // Amount 42, as Program.cs starts it, gives approved true; 101 would give false.
        return Task.FromResult(new Dictionary<string, object> { ["approved"] = amount <= 100 });
    }
}
