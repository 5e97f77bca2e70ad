namespace SELBEVAN.Workflow.Models;

/// <summary>
/// Настройки интеграции с Camunda
/// </summary>
public class CamundaSettings
{
    /// <summary>
    /// Определяет, следует ли использовать интеграцию с Camunda
    /// </summary>
    public bool IsEnabled { get; set; }

    /// <summary>
    /// Строка подключения к Camunda с основным API
    /// </summary>
    public string Address { get; set; }
    
    /// <summary>
    /// Имя пользователя для доступа к camunda
    /// </summary>
    public string Login { get; set; }
    
    /// <summary>
    /// Пароль для доступа к camunda
    /// </summary>
    public string Password { get; set; }
    
    /// <summary>
    /// Идентификатор внешнего обработчика тасков
    /// </summary>
    public string WorkerId { get; set; }

    /// <summary>
    /// Кол-во запрашиваемых за один вызов API тасков
    /// </summary>
    public int DefaultFetchCount { get; set; } = 20;
    
    /// <summary>
    /// Время блокировки таска по-умолчанию
    /// </summary>
    public TimeSpan DefaultLockDuration { get; set; } = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Настройки отдельных топиков (тип таска)
    /// </summary>
    public Dictionary<string, TimeSpan> TopicLockDuration { get; set; } = new();

    /// <summary>
    /// Время ожидания таска
    /// </summary>
    public TimeSpan ExternalTaskFetchWaitTime { get; set; } = TimeSpan.FromMinutes(1);
}
