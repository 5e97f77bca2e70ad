/*
 * Exercises the external task and user task services. Most tests use the shared provider: they
 * deploy, start an instance, then fetch, read and complete its tasks. The lock test builds its own
 * provider with per-topic lock settings and adds the Recorder handler to the "CamundaClient" HTTP
 * client. This captures the request bodies so the lockDuration sent for each topic can be read
 * from the first request. The last test checks that empty or unknown input gives null or false.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using SELBEVAN.Workflow.Extensions;
using SELBEVAN.Workflow.Interfaces;
using Xunit;

namespace SELBEVAN.Workflow.Tests;

public class TaskTests(EngineFixture engine) : EngineTests(engine)
{
    private IWorkflowExternalTaskService ExternalTasks => Services.GetRequiredService<IWorkflowExternalTaskService>();

    private IWorkflowUserTaskService UserTasks => Services.GetRequiredService<IWorkflowUserTaskService>();

    [Fact]
    public async Task GetExternalTasks_locks_each_topic_for_its_configured_duration_or_the_default()
    {
        var sent = new List<string>();
        // Settings are TimeSpan strings: "00:00:01" is one second and "30.00:00:00" is 30 days.
        // The topic "Default" has no setting.
        var services = new ServiceCollection().AddLogging().AddCamundaWorkflow(Engine.Configuration(
            ("Camunda:TopicLockDuration:Short", "00:00:01"), ("Camunda:TopicLockDuration:Long", "30.00:00:00")));
        // Bodies sent through this named client land in sent, and the test reads the first one as
        // the fetch request.
        services.AddHttpClient("CamundaClient").AddHttpMessageHandler(() => new Recorder(sent));
        var externalTasks = services.BuildServiceProvider().GetRequiredService<IWorkflowExternalTaskService>();
        string[] topics = ["Short", "Long", "Default"];
        foreach (var topic in topics)
        {
            await Deploy(topic: topic);
            await Start();
        }

        // The first fetch locks all three tasks, one per topic. A second fetch right after finds
        // nothing, because they are still locked.
        Assert.Equal(3, (await externalTasks.GetExternalTasks([Tenant], topics, 10)).Count);
        Assert.Empty(await externalTasks.GetExternalTasks([Tenant], topics, 10));

        var locks = JsonDocument.Parse(sent[0]).RootElement.GetProperty("topics").EnumerateArray()
            .ToDictionary(t => t.GetProperty("topicName").GetString(), t => t.GetProperty("lockDuration").GetInt64());
        // Values are milliseconds: 1 s gives 1000, 30 days gives 30 × 86,400,000 = 2,592,000,000,
        // and the topic without a setting gets 60,000, one minute.
        Assert.Equal(new Dictionary<string, long> { ["Short"] = 1000, ["Long"] = 2_592_000_000, ["Default"] = 60_000 }, locks);
    }

    [Fact]
    public async Task CompleteExternalTask_writes_the_variables_into_the_instance()
    {
        await Deploy();
        await Start();
        var task = Assert.Single(await ExternalTasks.GetExternalTasks([Tenant], ["Check"], 10));

        Assert.True(await ExternalTasks.CompleteExternalTask(task.Id, new Dictionary<string, object> { ["checked"] = true }));

        Assert.True((await Find()).GetVariableByName<bool>("checked"));
        // After completion the task is no longer offered for the Check topic.
        Assert.Empty(await ExternalTasks.GetExternalTasks([Tenant], ["Check"], 10));
    }

    [Fact]
    public async Task GetUserTasks_finds_tasks_by_candidate_user_and_by_candidate_groups()
    {
        await Deploy();
        var id = await Start();

        // The same task is found by candidate user alice alone and by the group list alone, and
        // both results carry its name, instance id and form key.
        var byUser = Assert.Single(await UserTasks.GetUserTasks("alice", [], Tenant));
        var byGroup = Assert.Single(await UserTasks.GetUserTasks(null, ["drivers", "managers"], Tenant));

        Assert.All([byUser, byGroup], t => Assert.Equal(("Review", id, "form:review"), (t.Name, t.ProcessId, t.FormKey)));
        Assert.Empty(await UserTasks.GetUserTasks("bob", ["drivers"], Tenant));
        Assert.Equal(2, await UserTasks.GetUserTasksCount("alice", ["clerks"], Tenant));
    }

    [Fact]
    public async Task GetUserTaskById_and_GetTaskVariables_read_the_task()
    {
        await Deploy();
        var id = await Start(variables: new() { ["amount"] = 5 });
        var taskId = (await UserTasks.GetUserTasks("alice", [], Tenant))[0].Id;

        var task = await UserTasks.GetUserTaskById(taskId);

        Assert.Equal((taskId, "Review", id, "form:review"), (task.Id, task.Name, task.ProcessId, task.FormKey));
        // The task's variables include the instance variable amount set at start.
        Assert.Equal(5, (await UserTasks.GetTaskVariables(taskId))["amount"]);
    }

    [Fact]
    public async Task CompleteUserTask_writes_the_variables_and_closes_the_task()
    {
        await Deploy();
        await Start();
        var taskId = (await UserTasks.GetUserTasks("alice", [], Tenant))[0].Id;

        Assert.True(await UserTasks.CompleteUserTask(taskId, new Dictionary<string, object> { ["approved"] = true }));

        Assert.True((await Find()).GetVariableByName<bool>("approved"));
        Assert.Empty(await UserTasks.GetUserTasks("alice", [], Tenant));
    }

    [Fact]
    public async Task Empty_tenants_an_unknown_user_task_or_external_task_give_null_or_false()
    {
        // An empty tenant list gives null. An unknown task id gives null on read and false on
        // completion, even with null variables.
        Assert.Null(await ExternalTasks.GetExternalTasks([], ["Check"], 10));
        Assert.Null(await UserTasks.GetUserTaskById("unknown"));
        Assert.False(await ExternalTasks.CompleteExternalTask("unknown", null));
    }

    /// <summary>
    /// Keeps the body of each request that the services send.
    /// </summary>
    private class Recorder(List<string> bodies) : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            // Reads the body before forwarding, so the request still reaches the engine through
            // the base handler.
            bodies.Add(await request.Content.ReadAsStringAsync(cancellationToken));
            return await base.SendAsync(request, cancellationToken);
        }
    }
}
