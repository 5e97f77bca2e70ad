/*
 * Mutable tenant code list, shared as a singleton and read every pass.
 */
using System.Collections.Generic;

namespace SELBEVAN.Workflow.TaskWorker.Models
{
    public class WorkflowTenants
    {
        public List<string> Tenants { get; set; } = new List<string>();
    }
}
