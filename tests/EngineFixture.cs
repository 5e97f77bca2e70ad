using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SELBEVAN.Workflow.Extensions;
using SELBEVAN.Workflow.Interfaces;
using SELBEVAN.Workflow.Models;
using Xunit;

namespace SELBEVAN.Workflow.Tests;

/// <summary>
/// Starts the engine stand-in on a free loopback port for the whole test run.
/// </summary>
public sealed class EngineFixture : IDisposable
{
    private readonly Process _engine;

    public EngineFixture()
    {
        // Port 0 makes the system pick a free port; the listener is stopped at once so that the
        // engine process can bind that port itself.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Address = $"http://127.0.0.1:{port}/engine-rest/";

        // The relative dll name resolves against the working directory, so CamundaEngine.dll has
        // to sit in the test output folder.
        var start = new ProcessStartInfo("dotnet", $"CamundaEngine.dll --urls http://127.0.0.1:{port}")
        {
            WorkingDirectory = AppContext.BaseDirectory
        };
        // The double underscores map to the configuration key Logging:LogLevel:Default, which
        // keeps the engine's informational logs quiet.
        start.Environment["Logging__LogLevel__Default"] = "Warning";
        _engine = Process.Start(start);

        using var http = new HttpClient();
        // Polls every 200 ms; the filter lets tries 0 to 149 retry, so after about 30 seconds of
        // failures the 151st failure escapes and the fixture, and with it the collection, fails.
        for (var tries = 0; ; tries++)
        {
            try
            {
                // Blocking on Result is needed because a constructor cannot await; a failure
                // status throws and counts as a failed try.
                http.GetAsync(Address + "process-definition").Result.EnsureSuccessStatusCode();
                return;
            }
            catch (Exception) when (tries < 150)
            {
                Thread.Sleep(200);
            }
        }
    }

    public string Address { get; }

    /// <summary>
    /// Settings pointing at the stand-in, as a host would read them, with the given entries on top.
    /// </summary>
    public IConfiguration Configuration(params (string Key, string Value)[] settings)
    {
        // Defaults come first so that the given settings replace any key they share; for example
        // ("Camunda:IsEnabled", "false") overrides the true here.
        var values = new Dictionary<string, string>
        {
            ["Camunda:IsEnabled"] = "true",
            ["Camunda:Address"] = Address,
            ["Camunda:WorkerId"] = "tests",
            ["Camunda:ExternalTaskFetchWaitTime"] = "00:00:00.1"
        };
        foreach (var (key, value) in settings)
        {
            values[key] = value;
        }

        return new ConfigurationBuilder().AddInMemoryCollection(values).Build();
    }

    public void Dispose()
    {
        _engine.Kill();
        _engine.Dispose();
    }
}

/// <summary>
/// xUnit builds one EngineFixture for all classes marked with this collection name and disposes it
/// after the last of them.
/// </summary>
[CollectionDefinition("engine")]
public class EngineCollection : ICollectionFixture<EngineFixture>
{
}

/// <summary>
/// Each test gets its own tenant and the services that AddCamundaWorkflow registers.
/// </summary>
[Collection("engine")]
public abstract class EngineTests(EngineFixture engine, params (string Key, string Value)[] settings)
{
    /// <summary>
    /// Format N gives 32 hex digits without hyphens, a fresh tenant id for each test class
    /// instance.
    /// </summary>
    protected readonly string Tenant = Guid.NewGuid().ToString("N");

    protected EngineFixture Engine { get; } = engine;

    /// <summary>
    /// Built per instance from the fixture's configuration, with the settings passed by the derived
    /// class on top.
    /// </summary>
    protected IServiceProvider Services { get; } =
        new ServiceCollection().AddLogging().AddCamundaWorkflow(engine.Configuration(settings)).BuildServiceProvider();

    protected IWorkflowProcessService Processes => Services.GetRequiredService<IWorkflowProcessService>();

    /// <summary>
    /// Deploys a process with one external task of the topic, one user task and one message.
    /// </summary>
    protected Task<bool> Deploy(string versionTag = "v1", string topic = "Check", string tenant = null) =>
        Services.GetRequiredService<IWorkflowDeploymentService>().CreateDeployment(new Deployment
        {
            ProcessName = "order",
            TenantId = tenant ?? Tenant,
            Files =
            {
                new DeploymentFile
                {
                    FileName = "order.bpmn",
                    FileBytes = Encoding.UTF8.GetBytes($"""
                        <?xml version="1.0" encoding="UTF-8"?>
                        <bpmn:definitions xmlns:bpmn="http://www.omg.org/spec/BPMN/20100524/MODEL"
                            xmlns:camunda="http://camunda.org/schema/1.0/bpmn" id="definitions">
                          <bpmn:process id="order" name="Order" camunda:versionTag="{versionTag}" isExecutable="true">
                            <bpmn:serviceTask id="check" camunda:type="external" camunda:topic="{topic}" />
                            <bpmn:userTask id="review" name="Review" camunda:formKey="form:review"
                                camunda:candidateUsers="alice" camunda:candidateGroups="clerks,managers" />
                          </bpmn:process>
                          <bpmn:message id="paid" name="Paid" />
                        </bpmn:definitions>
                        """)
                }
            }
        });

    /// <summary>
    /// Always starts in the test's own tenant, with version latest by default and an empty variable
    /// map when none is given.
    /// </summary>
    protected Task<string> Start(string version = "latest", string versionTag = null, string businessKey = "b1",
        Dictionary<string, object> variables = null) =>
        Processes.StartProcessInstance(new ProcessDefinitionRequest { Key = "order", Version = version, VersionTag = versionTag },
            businessKey, Tenant, variables ?? new());

    /// <summary>
    /// Looks the instance up by definition key order and the business key, within the test's tenant
    /// only.
    /// </summary>
    protected Task<ProcessInstanceData> Find(string businessKey = "b1") =>
        Processes.GetProcessInstance(new ProcessInstanceData { DefinitionKey = "order", BusinessKey = businessKey }, Tenant);
}
