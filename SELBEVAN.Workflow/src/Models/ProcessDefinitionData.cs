namespace SELBEVAN.Workflow.Models;

/// <summary>
/// Информация по процессу 
/// </summary>
public class ProcessDefinitionData
{
    /// <summary>
    /// Идентификатор процесса
    /// </summary>
    public string Id { get; set; }
    
    /// <summary>
    /// Код процесса
    /// </summary>
    public string Key { get; set; }
    
    /// <summary>
    /// Версия процесса
    /// </summary>
    public int Version { get; set; }
    
    /// <summary>
    /// Тег версии процесса
    /// </summary>
    public string VersionTag { get; set; }
    
    /// <summary>
    /// Заголовок процесса
    /// </summary>
    public string Title { get; set; }
}
