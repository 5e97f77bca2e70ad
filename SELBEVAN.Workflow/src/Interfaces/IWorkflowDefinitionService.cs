/*
 * Contract for fetching a process definition's data by its definition identifier.
 */
using SELBEVAN.Workflow.Models;
using System.Threading.Tasks;

namespace SELBEVAN.Workflow.Interfaces
{
    public interface IWorkflowDefinitionService
    {
        Task<ProcessDefinitionData> GetProcessDefinition(string definitionId);
    }
}
