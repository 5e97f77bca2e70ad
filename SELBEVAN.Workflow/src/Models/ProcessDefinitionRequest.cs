namespace SELBEVAN.Workflow.Models;

/// <summary>
/// Запрос на конкретную версию процесса
/// </summary>
public class ProcessDefinitionRequest
{
    /// <summary>
    /// Идентификатор процесса
    /// </summary>
    public string Key { get; set; }
    
    /// <summary>
    /// Номер версии процесса (или latest - для последней версии)
    /// </summary>
    public string Version { get; set; }
    
    /// <summary>
    /// Тег версии процесса (если указан, то именно тег имеет приоритет перед Version) 
    /// </summary>
    public string VersionTag { get; set; }
}
