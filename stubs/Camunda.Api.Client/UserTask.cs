// Stand-in for the Camunda.Api.Client library: user tasks (see CamundaClient.cs).
using System.Text.Json.Serialization;

namespace Camunda.Api.Client.UserTask;

public class UserTaskService(RestClient rest)
{
    public UserTaskResource this[string id] => new(rest, "task/" + id);

    public QueryResource<UserTaskInfo> Query(TaskQuery query) => new(() => rest.Post<List<UserTaskInfo>>("task", query));
}

public class UserTaskResource(RestClient rest, string path)
{
    public VariableResource Variables => new(rest, path);

    public Task<UserTaskInfo> Get() => rest.Get<UserTaskInfo>(path);

    public Task Complete(CompleteTask complete) => rest.Post<object>(path + "/complete", complete);
}

public class TaskQuery
{
    public string CandidateUser { get; set; }

    public List<string> CandidateGroups { get; set; } = new();

    public bool? Suspended { get; set; }

    [JsonPropertyName("tenantIdIn")]
    public List<string> TenantIds { get; set; } = new();
}

public class UserTaskInfo
{
    public string Id { get; set; }

    public string Name { get; set; }

    public string ProcessInstanceId { get; set; }

    public string FormKey { get; set; }
}

public class CompleteTask
{
    public Dictionary<string, VariableValue> Variables { get; set; } = new();
}
