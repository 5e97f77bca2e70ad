/*
 * Contract for user tasks offered to a candidate user or candidate groups within a tenant:
 * counting and listing them, fetching one by id and its variables, and completing it with
 * variables.
 */
using SELBEVAN.Workflow.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SELBEVAN.Workflow.Interfaces
{
    public interface IWorkflowUserTaskService
    {
        Task<int> GetUserTasksCount(string candidateUser, IEnumerable<string> candidateGroups, string tenantId);

        Task<List<UserTask>> GetUserTasks(string candidateUser, IEnumerable<string> candidateGroups, string tenantId);

        Task<Dictionary<string, object>> GetTaskVariables(string taskId);

        Task<UserTask> GetUserTaskById(string id);

        Task<bool> CompleteUserTask(string id, IDictionary<string, object> variables);
    }
}
