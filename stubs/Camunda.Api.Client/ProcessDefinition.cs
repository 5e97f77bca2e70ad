// Stand-in for the Camunda.Api.Client library: process definitions (see CamundaClient.cs).
using Camunda.Api.Client.ProcessInstance;

namespace Camunda.Api.Client.ProcessDefinition;

public class ProcessDefinitionService(RestClient rest)
{
    public ProcessDefinitionResource this[string id] => new(rest, "process-definition/" + id);

    public QueryResource<ProcessDefinitionInfo> Query(ProcessDefinitionQuery query) =>
        new(() => rest.Get<List<ProcessDefinitionInfo>>("process-definition?" + query.ToQueryString()));
}

public class ProcessDefinitionResource(RestClient rest, string path)
{
    public Task<ProcessDefinitionInfo> Get() => rest.Get<ProcessDefinitionInfo>(path);

    public Task<ProcessInstanceInfo> StartProcessInstance(StartProcessInstance parameters) =>
        rest.Post<ProcessInstanceInfo>(path + "/start", parameters);
}

public class ProcessDefinitionQuery
{
    public List<string> TenantIds { get; set; } = new();

    public string Key { get; set; }

    public bool? LatestVersion { get; set; }

    public string VersionTag { get; set; }

    public int? Version { get; set; }

    internal string ToQueryString()
    {
        var parameters = new Dictionary<string, string>
        {
            ["key"] = Key,
            ["version"] = Version?.ToString(),
            ["versionTag"] = VersionTag,
            ["latestVersion"] = LatestVersion is { } latest ? RestClient.Lower(latest) : null,
            ["tenantIdIn"] = TenantIds.Count > 0 ? string.Join(",", TenantIds) : null
        };

        return string.Join("&", parameters.Where(p => p.Value != null)
            .Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
    }
}

public class ProcessDefinitionInfo
{
    public string Id { get; set; }

    public string Key { get; set; }

    public int Version { get; set; }

    public string VersionTag { get; set; }

    public string Name { get; set; }
}

public class StartProcessInstance
{
    public string BusinessKey { get; set; }

    public Dictionary<string, VariableValue> Variables { get; set; } = new();

    public StartProcessInstance SetVariable(string name, object value)
    {
        Variables[name] = VariableValue.FromObject(value);
        return this;
    }
}
