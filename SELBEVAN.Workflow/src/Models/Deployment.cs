/*
 * Carries a deployment request: a process name, a tenant id, and the files whose bytes and file
 * names CreateDeployment uploads.
 */
namespace SELBEVAN.Workflow.Models;

public class Deployment
{
    public string ProcessName { get; set; }
    
    public string TenantId { get; set; }

    public List<DeploymentFile> Files { get; set; } = new List<DeploymentFile>();
}

public class DeploymentFile
{
    public string Name { get; set; }
    
    public string FileName { get; set; }
    
    public byte[] FileBytes { get; set; }
}
