// The host's part for the external task worker: deploys order.bpmn to one tenant, starts one
// instance and runs the worker, which hands the instance's task to OrderCheck, until Ctrl+C.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SELBEVAN.Workflow.Interfaces;
using SELBEVAN.Workflow.Models;
using SELBEVAN.Workflow.TaskWorker.Extensions;
using SELBEVAN.Workflow.TaskWorker.Models;
using WorkerHost;

const string tenant = "example";

var builder = Host.CreateApplicationBuilder(args);
builder.Services.RegisterCamundaExternalTaskWorker(builder.Configuration).Register<OrderCheck>();
builder.Services.AddSingleton<OrderCheck>();
using var host = builder.Build();
host.Services.GetRequiredService<WorkflowTenants>().Tenants.Add(tenant);

using (var scope = host.Services.CreateScope())
{
    await scope.ServiceProvider.GetRequiredService<IWorkflowDeploymentService>().CreateDeployment(new Deployment
    {
        ProcessName = "order",
        TenantId = tenant,
        Files = { new DeploymentFile { FileName = "order.bpmn", FileBytes = File.ReadAllBytes("order.bpmn") } }
    });
    var id = await scope.ServiceProvider.GetRequiredService<IWorkflowProcessService>().StartProcessInstance(
        new ProcessDefinitionRequest { Key = "order", Version = "latest" }, "order-1", tenant,
        new Dictionary<string, object> { ["amount"] = 42 });
    host.Services.GetRequiredService<ILogger<Program>>().LogInformation("Started process instance {Id}", id);
}

await host.RunAsync();
