/*
 * Exercises the process services against the engine shared through the fixture. Each test deploys
 * a model with the base class's Deploy helper, starts instances with Start, and reads them back
 * through Find or the services. The checks cover definition keys and versions, variables, tenant
 * scoping, message correlation and deletion. Bad input is expected to yield null or false, except
 * a message that matches no instance, which throws. The last test needs no engine and only checks
 * the registrations.
 */
using Microsoft.Extensions.DependencyInjection;
using SELBEVAN.Workflow.Extensions;
using SELBEVAN.Workflow.Interfaces;
using SELBEVAN.Workflow.Models;
using Xunit;

namespace SELBEVAN.Workflow.Tests;

public class ProcessTests(EngineFixture engine) : EngineTests(engine)
{
    [Fact]
    public async Task CreateDeployment_and_GetProcessDefinition_read_back_the_deployed_process()
    {
        Assert.True(await Deploy("v7"));
        await Start();

        var definition = await Services.GetRequiredService<IWorkflowDefinitionService>()
            .GetProcessDefinition((await Find()).DefinitionId);

        // Key "order" and title "Order" come from the deployed model, the tag is the one passed to
        // Deploy, and the single deployment here is expected to be version 1.
        Assert.Equal(("order", "Order", "v7", 1), (definition.Key, definition.Title, definition.VersionTag, definition.Version));
    }

    /// <summary>
    /// With v1 and v2 in the test tenant, "1" selects version 1 and "latest" selects version 2. A
    /// tag alone selects its version. When both are given ("2" with "v1"), the result is 1, so the
    /// tag wins over the number.
    /// </summary>
    [Theory]
    [InlineData("1", null, 1)]
    [InlineData("latest", null, 2)]
    [InlineData(null, "v1", 1)]
    [InlineData("2", "v1", 1)]
    public async Task StartProcessInstance_picks_the_definition_by_version_tag_or_latest(string version, string versionTag,
        int expected)
    {
        await Deploy("v1");
        await Deploy("v2");
        // Goes into a fresh random tenant, so "latest" in the test tenant must still resolve to
        // version 2 and not to this third deployment.
        await Deploy("v3", tenant: Guid.NewGuid().ToString("N"));

        Assert.NotNull(await Start(version, versionTag));

        var definition = await Services.GetRequiredService<IWorkflowDefinitionService>()
            .GetProcessDefinition((await Find()).DefinitionId);
        Assert.Equal(expected, definition.Version);
    }

    [Fact]
    public async Task GetProcessInstance_returns_the_instance_with_its_variables()
    {
        await Deploy();
        var id = await Start(variables: new() { ["amount"] = 5, ["customer"] = "acme" });

        var instance = await Find();

        Assert.Equal(id, instance.Id);
        Assert.Equal(5, instance.GetVariableByName<int>("amount"));
        Assert.Equal("acme", instance.GetVariableByNameOrDefault<string>("customer"));
        // A missing name gives null through the OrDefault reader, while the strict reader below
        // throws InvalidOperationException.
        Assert.Null(instance.GetVariableByNameOrDefault<string>("missing"));
        Assert.Throws<InvalidOperationException>(() => instance.GetVariableByName<string>("missing"));
    }

    [Fact]
    public async Task CheckProcessExistence_finds_the_instance_only_in_its_tenant()
    {
        await Deploy();
        var id = await Start();

        Assert.True(await Processes.CheckProcessExistence(id, Tenant));
        // The same id under another tenant is reported as absent.
        Assert.False(await Processes.CheckProcessExistence(id, "other"));
    }

    [Fact]
    public async Task GetProcessInstancesIdsByVariables_returns_the_instances_whose_variables_all_match()
    {
        await Deploy();
        var first = await Start(variables: new() { ["amount"] = 5, ["customer"] = "acme" });
        var second = await Start(variables: new() { ["amount"] = 6, ["customer"] = "acme" });

        // Only the first instance matches both amount 5 and customer acme. An empty filter matches
        // every instance under business key b1, which Start uses unless told otherwise.
        Assert.Equal([first], await Processes.GetProcessInstancesIdsByVariables("b1", Tenant,
            new() { ["amount"] = 5, ["customer"] = "acme" }));
        Assert.Equal(2, (await Processes.GetProcessInstancesIdsByVariables("b1", Tenant, new())).Count);
    }

    [Fact]
    public async Task SendMessageToProcess_writes_variables_into_the_correlated_instance_and_throws_when_none_matches()
    {
        await Deploy();
        await Start(variables: new() { ["amount"] = 5 });

        // Correlates on amount = 5 and writes paid = true into that instance, which Find then
        // reads back.
        Assert.True(await Processes.SendMessageToProcess("Paid", "b1", Tenant,
            new Dictionary<string, object> { ["amount"] = 5 }, new Dictionary<string, object> { ["paid"] = true }));
        Assert.True((await Find()).GetVariableByName<bool>("paid"));

        // No instance has amount 7, so the call must fail; any exception type is accepted.
        await Assert.ThrowsAnyAsync<Exception>(() => Processes.SendMessageToProcess("Paid", "b1", Tenant,
            new Dictionary<string, object> { ["amount"] = 7 }, new Dictionary<string, object>()));
    }

    [Fact]
    public async Task DeleteProcessInstance_deletes_the_instances_of_the_definition_and_business_key()
    {
        await Deploy();
        await Start();
        await Start();
        await Start(businessKey: "b2");

        // Removes both b1 instances of definition "order", while the b2 instance must survive.
        Assert.True(await Processes.DeleteProcessInstance("order", "b1", Tenant));

        Assert.Empty(await Processes.GetProcessInstancesIdsByVariables("b1", Tenant, new()));
        Assert.NotNull(await Find("b2"));
    }

    [Fact]
    public async Task DeleteProcessInstanceById_deletes_the_instance()
    {
        await Deploy();
        var id = await Start();

        await Processes.DeleteProcessInstanceById(id, Tenant);

        Assert.False(await Processes.CheckProcessExistence(id, Tenant));
    }

    [Fact]
    public async Task Blank_tenant_unknown_definition_and_a_part_that_is_not_BPMN_give_null_or_false()
    {
        await Deploy();

        // A whitespace tenant gives null on start. An empty tenant gives false on delete, and a
        // null tenant gives null on read. The remaining checks cover a version that was never
        // deployed, an unknown definition id, and a deployment holding only a text file, which
        // returns false.
        Assert.Null(await Processes.StartProcessInstance(new ProcessDefinitionRequest { Key = "order", Version = "1" },
            "b1", " ", new Dictionary<string, object>()));
        Assert.False(await Processes.DeleteProcessInstance("order", "b1", ""));
        Assert.Null(await Processes.GetProcessInstance(new ProcessInstanceData { DefinitionKey = "order" }, null));
        Assert.Null(await Start(version: "9"));
        Assert.Null(await Services.GetRequiredService<IWorkflowDefinitionService>().GetProcessDefinition("unknown"));
        Assert.False(await Services.GetRequiredService<IWorkflowDeploymentService>().CreateDeployment(new Deployment
        {
            TenantId = Tenant,
            Files = { new DeploymentFile { FileName = "notes.txt", FileBytes = "not a model"u8.ToArray() } }
        }));
    }

    [Fact]
    public void AddCamundaWorkflow_registers_nothing_when_disabled()
    {
        // With Camunda:IsEnabled set to false, the extension leaves the collection with no
        // services at all.
        var services = new ServiceCollection().AddCamundaWorkflow(Engine.Configuration(("Camunda:IsEnabled", "false")));

        Assert.Empty(services);
    }
}
