// Stand-in for the Camunda.Api.Client library: external tasks (see CamundaClient.cs).
using System.Text.Json.Serialization;

namespace Camunda.Api.Client.ExternalTask;

public class ExternalTaskService(RestClient rest)
{
    public ExternalTaskResource this[string id] => new(rest, "external-task/" + id);

    public Task<List<LockedExternalTask>> FetchAndLock(FetchExternalTasks fetch) =>
        rest.Post<List<LockedExternalTask>>("external-task/fetchAndLock", fetch);
}

public class ExternalTaskResource(RestClient rest, string path)
{
    public Task Complete(CompleteExternalTask complete) => rest.Post<object>(path + "/complete", complete);
}

public class FetchExternalTasks
{
    public string WorkerId { get; set; }

    public int MaxTasks { get; set; }

    public List<FetchExternalTaskTopic> Topics { get; set; } = new();
}

public class FetchExternalTaskTopic(string topicName, long lockDuration)
{
    public string TopicName { get; set; } = topicName;

    /// <summary>
    /// Milliseconds.
    /// </summary>
    public long LockDuration { get; set; } = lockDuration;

    [JsonPropertyName("tenantIdIn")]
    public List<string> TenantIds { get; set; } = new();
}

public class LockedExternalTask
{
    public string Id { get; set; }

    public string TopicName { get; set; }

    public string ProcessInstanceId { get; set; }

    public string ProcessDefinitionId { get; set; }

    public string ProcessDefinitionKey { get; set; }

    public string BusinessKey { get; set; }

    public string TenantId { get; set; }

    public Dictionary<string, VariableValue> Variables { get; set; } = new();
}

public class CompleteExternalTask
{
    public string WorkerId { get; set; }

    public Dictionary<string, VariableValue> Variables { get; set; } = new();
}
