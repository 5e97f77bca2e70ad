/*
 * Plain data class naming a workflow to start by definition name, numeric id and workflow name.
 */
namespace SELBEVAN.Workflow.Models
{
    public class WorkflowToStart
    {
        public string DefinitionName { get; set; }

        public int WorkflowId { get; set; }

        public string WorkflowName { get; set; }
    }
}
