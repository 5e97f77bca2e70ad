namespace SELBEVAN.Workflow.Models;

/// <summary>
/// Информация о рабочем процессе
/// </summary>
public class ProcessInstanceData
{
    /// <summary>
    /// Идентификатор процесса
    /// </summary>
    public string Id { get; set; }
    
    /// <summary>
    /// Идентификатор модели процесса
    /// </summary>
    public string DefinitionId { get; set; }
    
    /// <summary>
    /// Ключ модели процесса
    /// </summary>
    public string DefinitionKey { get; set; }
    
    /// <summary>
    /// Бизнес-ключ процесса
    /// </summary>
    public string BusinessKey { get; set; }
    
    /// <summary>
    /// Тенант процесса
    /// </summary>
    public string TenantId { get; set; }
    
    /// <summary>
    /// Переменные процесса
    /// </summary>
    public IReadOnlyDictionary<string, object> Variables { get; set; } 
}
