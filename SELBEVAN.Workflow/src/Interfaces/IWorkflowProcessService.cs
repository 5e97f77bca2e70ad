/*
 * Contract for process-instance operations within a tenant: starting an instance of a definition
 * under a business key with variables, looking up, checking and deleting instances, sending a
 * message to a process, and listing instance ids that match variable values.
 */
using SELBEVAN.Workflow.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SELBEVAN.Workflow.Interfaces
{
    public interface IWorkflowProcessService
    {
        Task<string> StartProcessInstance(ProcessDefinitionRequest processDefinition, string businessKey, string tenant, IDictionary<string, object> variables);

        Task<bool> DeleteProcessInstance(string definitionKey, string businessKey, string tenant);

        Task<ProcessInstanceData> GetProcessInstance(ProcessInstanceData instanceData, string tenant);

        Task<bool> CheckProcessExistence(string processId, string tenant);

        Task<bool> SendMessageToProcess(string messageName, string businessKey, string tenant, IDictionary<string, object> correlatedVariables, IDictionary<string, object> changedVariables);

        /// <summary>
        /// Unlike the key-based deletion above, this one reports no success flag.
        /// </summary>
        Task DeleteProcessInstanceById(string processId, string tenant);

        Task<List<string>> GetProcessInstancesIdsByVariables(string businessKey, string tenant, Dictionary<string, object> variables);
    }
}
