// Plain in-memory stand-in of the Camunda 7 engine's REST API under /engine-rest, for running and
// testing this project where no engine can be had. It keeps everything in memory and walks no
// sequence flow: starting an instance opens all of its external and user tasks at once.
// Start: dotnet run --project stubs/CamundaEngine -- --urls http://127.0.0.1:8080
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml;
using System.Xml.Linq;
using Camunda.Api.Client;
using Camunda.Api.Client.ExternalTask;
using Camunda.Api.Client.Message;
using Camunda.Api.Client.ProcessDefinition;
using Camunda.Api.Client.ProcessInstance;
using Camunda.Api.Client.UserTask;

var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(options =>
    options.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull);
var app = builder.Build();
var api = app.MapGroup("/engine-rest");

var gate = new object();
var definitions = new List<Definition>();
var instances = new List<Instance>();
var externalTasks = new List<OpenExternalTask>();
var userTasks = new List<OpenUserTask>();

// Unlike the engine, enable-duplicate-filtering and deploy-changed-only are never read here, so
// deploying an unchanged model again still adds a new version.
api.MapPost("/deployment/create", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    string tenant = form["tenant-id"];
    var processes = new List<(XElement Process, List<string> Messages)>();
    foreach (var file in form.Files)
    {
        try
        {
            var root = XDocument.Load(file.OpenReadStream()).Root;
            if (root.Name.LocalName != "definitions")
            {
                throw new XmlException($"root element is {root.Name.LocalName}, not definitions");
            }

            var messages = Elements(root, "message").Select(m => Attribute(m, "name")).ToList();
            processes.AddRange(Elements(root, "process").Select(p => (p, messages)));
        }
        catch (XmlException e)
        {
            return Error(400, $"Resource '{file.FileName}' is not a BPMN model: {e.Message}");
        }
    }

    var deploymentId = Guid.NewGuid().ToString();
    lock (gate)
    {
        foreach (var (process, messages) in processes)
        {
            var key = Attribute(process, "id");
            var version = definitions.Where(d => d.Key == key && d.TenantId == tenant)
                .Select(d => d.Version).DefaultIfEmpty().Max() + 1;
            definitions.Add(new Definition($"{key}:{version}:{Guid.NewGuid()}", key, version,
                Attribute(process, "versionTag"), Attribute(process, "name"), tenant, deploymentId,
                Elements(process, "serviceTask").Select(t => Attribute(t, "topic")).Where(t => t != null).ToList(),
                Elements(process, "userTask").Select(t => new UserTaskModel(Attribute(t, "name"),
                    Attribute(t, "formKey"), Split(Attribute(t, "candidateUsers")),
                    Split(Attribute(t, "candidateGroups")))).ToList(),
                messages));
        }
    }

    return Results.Json(new { id = deploymentId, name = (string)form["deployment-name"], tenantId = tenant });
});

api.MapGet("/process-definition", (string key, int? version, string versionTag, bool? latestVersion,
    string tenantIdIn) =>
{
    var tenants = tenantIdIn?.Split(',');
    lock (gate)
    {
        return definitions.Where(d => (key == null || d.Key == key) && (version == null || d.Version == version)
            && (versionTag == null || d.VersionTag == versionTag)
            && (tenants == null || tenants.Contains(d.TenantId))
            && (latestVersion != true || !definitions.Any(o =>
                o.Key == d.Key && o.TenantId == d.TenantId && o.Version > d.Version))).ToList();
    }
});

api.MapGet("/process-definition/{id}", (string id) =>
{
    lock (gate)
    {
        var definition = definitions.SingleOrDefault(d => d.Id == id);
        return definition == null ? NotFound("process definition", id) : Results.Json(definition);
    }
});

api.MapPost("/process-definition/{id}/start", (string id, StartProcessInstance start) =>
{
    lock (gate)
    {
        var definition = definitions.SingleOrDefault(d => d.Id == id);
        if (definition == null)
        {
            return NotFound("process definition", id);
        }

        var instance = new Instance(Guid.NewGuid().ToString(), definition.Id, start.BusinessKey,
            definition.TenantId, definition, new Dictionary<string, VariableValue>(start.Variables));
        instances.Add(instance);
        externalTasks.AddRange(definition.Topics.Select(topic => new OpenExternalTask(topic, instance)));
        userTasks.AddRange(definition.UserTasks.Select(task => new OpenUserTask(task, instance)));
        return Results.Json(instance);
    }
});

// The active flag and each variable's operator are ignored here, and a variable matches when its
// serialized value is equal; the engine applies both.
api.MapPost("/process-instance", (ProcessInstanceQuery query) =>
{
    lock (gate)
    {
        return instances.Where(i => (query.TenantIds.Count == 0 || query.TenantIds.Contains(i.TenantId))
            && (query.ProcessDefinitionKey == null || i.Definition.Key == query.ProcessDefinitionKey)
            && (query.BusinessKey == null || i.BusinessKey == query.BusinessKey)
            && query.Variables.All(v => i.Variables.TryGetValue(v.Name, out var value) && Same(value.Value, v.Value)))
            .ToList();
    }
});

// The skip flags in the query string are not read here, unlike the engine.
api.MapDelete("/process-instance/{id}", (string id) =>
{
    lock (gate)
    {
        if (instances.RemoveAll(i => i.Id == id) == 0)
        {
            return NotFound("process instance", id);
        }

        externalTasks.RemoveAll(t => t.Instance.Id == id);
        userTasks.RemoveAll(t => t.Instance.Id == id);
        return Results.NoContent();
    }
});

api.MapGet("/process-instance/{id}/variables", (string id) =>
{
    lock (gate)
    {
        var instance = instances.SingleOrDefault(i => i.Id == id);
        return instance == null ? NotFound("process instance", id) : Results.Json(instance.Variables);
    }
});

// Only instances of exactly the message's tenant can match here, so a message without a tenant id
// reaches only instances without one; the engine, given no tenant id, correlates across all
// tenants.
api.MapPost("/message", (CorrelationMessage message) =>
{
    lock (gate)
    {
        var matches = instances.Where(i => i.TenantId == message.TenantId
            && (message.BusinessKey == null || i.BusinessKey == message.BusinessKey)
            && i.Definition.Messages.Contains(message.MessageName)
            && message.CorrelationKeys.All(k =>
                i.Variables.TryGetValue(k.Key, out var value) && Same(value.Value, k.Value.Value))).ToList();
        if (matches.Count != 1)
        {
            return Error(400, $"Cannot correlate message '{message.MessageName}': {matches.Count} process instances match");
        }

        Write(matches[0], message.ProcessVariables);
        return Results.NoContent();
    }
});

api.MapPost("/external-task/fetchAndLock", (FetchExternalTasks fetch) =>
{
    var now = DateTime.UtcNow;
    var locked = new List<LockedExternalTask>();
    lock (gate)
    {
        foreach (var topic in fetch.Topics)
        {
            foreach (var task in externalTasks.Where(t => t.Topic == topic.TopicName && t.LockExpiration <= now
                && (topic.TenantIds.Count == 0 || topic.TenantIds.Contains(t.Instance.TenantId)))
                .Take(fetch.MaxTasks - locked.Count).ToList())
            {
                task.WorkerId = fetch.WorkerId;
                task.LockExpiration = now.AddMilliseconds(topic.LockDuration);
                locked.Add(new LockedExternalTask
                {
                    Id = task.Id,
                    TopicName = task.Topic,
                    ProcessInstanceId = task.Instance.Id,
                    ProcessDefinitionId = task.Instance.DefinitionId,
                    ProcessDefinitionKey = task.Instance.Definition.Key,
                    BusinessKey = task.Instance.BusinessKey,
                    TenantId = task.Instance.TenantId,
                    Variables = new Dictionary<string, VariableValue>(task.Instance.Variables)
                });
            }
        }
    }

    return locked;
});

api.MapPost("/external-task/{id}/complete", (string id, CompleteExternalTask complete) =>
{
    lock (gate)
    {
        var task = externalTasks.SingleOrDefault(t => t.Id == id);
        if (task == null)
        {
            return NotFound("external task", id);
        }

        if (task.WorkerId != complete.WorkerId)
        {
            return Error(500, $"External task '{id}' is not locked by worker '{complete.WorkerId}'");
        }

        Write(task.Instance, complete.Variables);
        externalTasks.Remove(task);
        return Results.NoContent();
    }
});

// The suspended flag of the query is ignored here, unlike the engine, which filters on it.
api.MapPost("/task", (TaskQuery query) =>
{
    lock (gate)
    {
        return userTasks.Where(t => (query.CandidateUser == null || t.Model.CandidateUsers.Contains(query.CandidateUser))
            && (query.CandidateGroups.Count == 0 || t.Model.CandidateGroups.Intersect(query.CandidateGroups).Any())
            && (query.TenantIds.Count == 0 || query.TenantIds.Contains(t.Instance.TenantId)))
            .Select(Info).ToList();
    }
});

api.MapGet("/task/{id}", (string id) =>
{
    lock (gate)
    {
        var task = userTasks.SingleOrDefault(t => t.Id == id);
        return task == null ? NotFound("task", id) : Results.Json(Info(task));
    }
});

api.MapGet("/task/{id}/variables", (string id) =>
{
    lock (gate)
    {
        var task = userTasks.SingleOrDefault(t => t.Id == id);
        return task == null ? NotFound("task", id) : Results.Json(task.Instance.Variables);
    }
});

api.MapPost("/task/{id}/complete", (string id, CompleteTask complete) =>
{
    lock (gate)
    {
        var task = userTasks.SingleOrDefault(t => t.Id == id);
        if (task == null)
        {
            return NotFound("task", id);
        }

        Write(task.Instance, complete.Variables);
        userTasks.Remove(task);
        return Results.NoContent();
    }
});

app.Run();

static UserTaskInfo Info(OpenUserTask task) => new()
{
    Id = task.Id,
    Name = task.Model.Name,
    ProcessInstanceId = task.Instance.Id,
    FormKey = task.Model.FormKey
};

static IEnumerable<XElement> Elements(XElement parent, string localName) =>
    parent.Descendants().Where(e => e.Name.LocalName == localName);

// Attributes are matched by local name, whatever their prefix.
static string Attribute(XElement element, string localName) =>
    element.Attributes().FirstOrDefault(a => a.Name.LocalName == localName)?.Value;

static string[] Split(string list) =>
    (list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

static bool Same(object left, object right) => JsonSerializer.Serialize(left) == JsonSerializer.Serialize(right);

static void Write(Instance instance, Dictionary<string, VariableValue> variables)
{
    foreach (var variable in variables)
    {
        instance.Variables[variable.Key] = variable.Value;
    }
}

static IResult Error(int status, string message) =>
    Results.Json(new { type = "InvalidRequestException", message }, statusCode: status);

static IResult NotFound(string what, string id) => Error(404, $"No {what} with id '{id}'");

record Definition(string Id, string Key, int Version, string VersionTag, string Name, string TenantId,
    string DeploymentId, [property: JsonIgnore] List<string> Topics,
    [property: JsonIgnore] List<UserTaskModel> UserTasks, [property: JsonIgnore] List<string> Messages);

record UserTaskModel(string Name, string FormKey, string[] CandidateUsers, string[] CandidateGroups);

record Instance(string Id, string DefinitionId, string BusinessKey, string TenantId,
    [property: JsonIgnore] Definition Definition, [property: JsonIgnore] Dictionary<string, VariableValue> Variables);

/// <summary>
/// An open external task; it is free to fetch while its lock has run out.
/// </summary>
class OpenExternalTask(string topic, Instance instance)
{
    public string Id { get; } = Guid.NewGuid().ToString();

    public string Topic { get; } = topic;

    public Instance Instance { get; } = instance;

    public string WorkerId { get; set; }

    public DateTime LockExpiration { get; set; }
}

record OpenUserTask(UserTaskModel Model, Instance Instance)
{
    public string Id { get; } = Guid.NewGuid().ToString();
}
