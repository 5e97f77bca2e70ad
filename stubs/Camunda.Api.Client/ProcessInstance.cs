// Stand-in for the Camunda.Api.Client library: process instances (see CamundaClient.cs).
using System.Text.Json.Serialization;

namespace Camunda.Api.Client.ProcessInstance;

public class ProcessInstanceService(RestClient rest)
{
    public ProcessInstanceResource this[string id] => new(rest, "process-instance/" + id);

    public QueryResource<ProcessInstanceInfo> Query(ProcessInstanceQuery query) =>
        new(() => rest.Post<List<ProcessInstanceInfo>>("process-instance", query));
}

public class ProcessInstanceResource(RestClient rest, string path)
{
    public VariableResource Variables => new(rest, path);

    public Task Delete(bool skipCustomListeners, bool skipIoMappings, bool skipSubprocesses) =>
        rest.Send<object>(HttpMethod.Delete, $"{path}?skipCustomListeners={RestClient.Lower(skipCustomListeners)}" +
            $"&skipIoMappings={RestClient.Lower(skipIoMappings)}&skipSubprocesses={RestClient.Lower(skipSubprocesses)}");
}

public class ProcessInstanceQuery
{
    [JsonPropertyName("tenantIdIn")]
    public List<string> TenantIds { get; set; } = new();

    public string ProcessDefinitionKey { get; set; }

    public string BusinessKey { get; set; }

    public bool? Active { get; set; }

    public List<VariableQueryParameter> Variables { get; set; } = new();
}

public class ProcessInstanceInfo
{
    public string Id { get; set; }

    public string DefinitionId { get; set; }
}
