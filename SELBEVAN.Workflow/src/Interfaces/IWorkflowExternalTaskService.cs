/*
 * Contract for external-task workers: fetch locked tasks by tenants, topics and a count, and
 * complete a task by id with variables.
 */
using Camunda.Api.Client.ExternalTask;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SELBEVAN.Workflow.Interfaces
{
    public interface IWorkflowExternalTaskService
    {
        Task<bool> CompleteExternalTask(string id, IDictionary<string, object> variables);

        Task<List<LockedExternalTask>> GetExternalTasks(IEnumerable<string> tenants, IEnumerable<string> topics, int fetchCount);
    }
}
