/*
 * Handlers take a topic and process data and return variables sent with completion.
 */
using SELBEVAN.Workflow.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SELBEVAN.Workflow.TaskWorker.Interfaces
{
    public interface IExternalTaskHandler
    {
        Task<Dictionary<string, object>> Handle(string taskKey, ProcessInstanceData processInstance);
    }
}
