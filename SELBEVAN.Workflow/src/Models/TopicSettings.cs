namespace SELBEVAN.Workflow.Models;

/// <summary>
/// Параметры конкретного топика
/// </summary>
public class TopicSettings
{
    /// <summary>
    /// Имя топика (типа таска)
    /// </summary>
    public string Name { get; set; }
    /// <summary>
    /// Продолжительность блокировки таска после получения воркером
    /// </summary>
    public TimeSpan LockDuration { get; set; }
}
