namespace SELBEVAN.Workflow.Models;

/// <summary>
/// Информация о пользовательском таске
/// </summary>
public class UserTask
{
    /// <summary>
    /// Идентификатор таска
    /// </summary>
    public string Id { get; set; }
    /// <summary>
    /// Имя таска
    /// </summary>
    public string Name { get; set; }
    /// <summary>
    /// Идентификатор процесса
    /// </summary>
    public string ProcessId { get; set; }
    /// <summary>
    /// Ключ формы
    /// </summary>
    public string FormKey { get; set; }
}
