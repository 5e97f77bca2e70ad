// Stand-in for the Camunda.Api.Client library, which NuGet does not serve here: only the members
// that this project calls, each sending its Camunda 7 REST request through the given HttpClient.
using System.Collections;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Camunda.Api.Client.Deployment;
using Camunda.Api.Client.ExternalTask;
using Camunda.Api.Client.Message;
using Camunda.Api.Client.ProcessDefinition;
using Camunda.Api.Client.ProcessInstance;
using Camunda.Api.Client.UserTask;

namespace Camunda.Api.Client;

/// <summary>
/// Entry point to the engine's REST API; the HttpClient's BaseAddress is the API root.
/// </summary>
public class CamundaClient
{
    private CamundaClient(RestClient rest)
    {
        ProcessDefinitions = new ProcessDefinitionService(rest);
        ProcessInstances = new ProcessInstanceService(rest);
        Messages = new MessageService(rest);
        ExternalTasks = new ExternalTaskService(rest);
        UserTasks = new UserTaskService(rest);
        Deployments = new DeploymentService(rest);
    }

    public static CamundaClient Create(HttpClient httpClient) => new(new RestClient(httpClient));

    public ProcessDefinitionService ProcessDefinitions { get; }

    public ProcessInstanceService ProcessInstances { get; }

    public MessageService Messages { get; }

    public ExternalTaskService ExternalTasks { get; }

    public UserTaskService UserTasks { get; }

    public DeploymentService Deployments { get; }
}

/// <summary>
/// Sends the requests and reads the JSON replies; a reply that is not a success throws with the
/// engine's own message.
/// </summary>
public class RestClient(HttpClient httpClient)
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { SkipEmptyCollections } }
    };

    internal static string Lower(bool value) => value ? "true" : "false";

    internal async Task<T> Send<T>(HttpMethod method, string path, HttpContent content = null)
    {
        using var response = await httpClient.SendAsync(new HttpRequestMessage(method, path) { Content = content });
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException(
                $"Camunda replied {(int)response.StatusCode}: {await response.Content.ReadAsStringAsync()}",
                null, response.StatusCode);
        }

        return response.StatusCode == HttpStatusCode.NoContent
            ? default
            : await response.Content.ReadFromJsonAsync<T>(Json);
    }

    internal Task<T> Get<T>(string path) => Send<T>(HttpMethod.Get, path);

    internal Task<T> Post<T>(string path, object body) =>
        Send<T>(HttpMethod.Post, path, JsonContent.Create(body, body.GetType(), options: Json));

    // Lists and dictionaries left empty count as unset and are not sent.
    private static void SkipEmptyCollections(JsonTypeInfo info)
    {
        foreach (var property in info.Properties.Where(p => typeof(ICollection).IsAssignableFrom(p.PropertyType)))
        {
            property.ShouldSerialize = (_, value) => value is ICollection { Count: > 0 };
        }
    }
}

/// <summary>
/// A list query that is sent when List is called.
/// </summary>
public class QueryResource<T>(Func<Task<List<T>>> list)
{
    public Task<List<T>> List() => list();
}

/// <summary>
/// The variables of a process instance or a task.
/// </summary>
public class VariableResource(RestClient rest, string path)
{
    public Task<Dictionary<string, VariableValue>> GetAll(bool deserializeValues = true) =>
        rest.Get<Dictionary<string, VariableValue>>($"{path}/variables?deserializeValues={RestClient.Lower(deserializeValues)}");
}

/// <summary>
/// A typed variable in the REST form {"value": …, "type": …}.
/// </summary>
public class VariableValue
{
    private object _value;

    /// <summary>
    /// The plain .NET value; one read from JSON is turned back into one by its type.
    /// </summary>
    public object Value
    {
        get => _value is JsonElement element ? FromJson(element) : _value;
        set => _value = value;
    }

    public string Type { get; set; }

    public static VariableValue FromObject(object value) => new()
    {
        Value = value is null or string or int or long or double or bool ? value : JsonSerializer.Serialize(value),
        Type = value switch
        {
            null => "Null",
            string => "String",
            int => "Integer",
            long => "Long",
            double => "Double",
            bool => "Boolean",
            _ => "Json"
        }
    };

    private object FromJson(JsonElement element) => Type switch
    {
        "Integer" => (object)element.GetInt32(),
        "Long" => element.GetInt64(),
        "Double" => element.GetDouble(),
        "Boolean" => element.GetBoolean(),
        _ => element.ValueKind switch
        {
            JsonValueKind.Null => null,
            JsonValueKind.String => element.GetString(),
            _ => element.GetRawText()
        }
    };
}

public class VariableQueryParameter
{
    public string Name { get; set; }

    public object Value { get; set; }

    public ConditionOperator Operator { get; set; }
}

[JsonConverter(typeof(JsonStringEnumConverter<ConditionOperator>))]
public enum ConditionOperator
{
    [JsonStringEnumMemberName("eq")]
    Equals
}
