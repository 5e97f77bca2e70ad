/*
 * Contract for submitting a deployment, reporting the outcome as a boolean.
 */
using SELBEVAN.Workflow.Models;
using System.Threading.Tasks;

namespace SELBEVAN.Workflow.Interfaces
{
    public interface IWorkflowDeploymentService
    {
        Task<bool> CreateDeployment(Deployment deployment);
    }
}
