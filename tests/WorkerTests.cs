/*
 * Runs the hosted external task worker end to end. The worker is registered with the Doubler
 * handler, and the test tenant is added to WorkflowTenants before it starts. A model whose topic
 * is the handler's type name is deployed and started with amount 21. The test then polls the
 * instance until the handler's result appears as a variable, and stops the worker.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using SELBEVAN.Workflow.Extensions;
using SELBEVAN.Workflow.Models;
using SELBEVAN.Workflow.TaskWorker.Extensions;
using SELBEVAN.Workflow.TaskWorker.Interfaces;
using SELBEVAN.Workflow.TaskWorker.Models;
using Xunit;

namespace SELBEVAN.Workflow.Tests;

public class WorkerTests(EngineFixture engine) : EngineTests(engine)
{
    [Fact]
    public async Task Hosted_worker_hands_the_task_to_the_handler_of_its_topic_and_completes_it_until_stopped()
    {
        var services = new ServiceCollection().AddLogging();
        services.RegisterCamundaExternalTaskWorker(Engine.Configuration()).Register<Doubler>();
        // The handler type is registered in the container so the worker can resolve it.
        services.AddSingleton<Doubler>();
        var provider = services.BuildServiceProvider();
        // The tenant is added before the worker starts, so the worker fetches tasks for it.
        provider.GetRequiredService<WorkflowTenants>().Tenants.Add(Tenant);
        await Deploy(topic: nameof(Doubler));
        await Start(variables: new() { ["amount"] = 21 });
        var worker = provider.GetRequiredService<IHostedService>();

        await worker.StartAsync(CancellationToken.None);
        var instance = await Find();
        // Polls up to 100 times at 100 ms intervals, about ten seconds, until doubled is written.
        for (var tries = 0; tries < 100 && !instance.Variables.ContainsKey("doubled"); tries++)
        {
            await Task.Delay(100);
            instance = await Find();
        }

        // Stopping is capped at ten seconds, so a worker that never stops fails the test instead
        // of hanging it.
        await worker.StopAsync(CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(42, instance.GetVariableByName<int>("doubled"));
    }

    private class Doubler : IExternalTaskHandler
    {
        /// <summary>
        /// Reads amount from the instance and returns twice its value: 21 becomes 42.
        /// </summary>
        public Task<Dictionary<string, object>> Handle(string taskKey, ProcessInstanceData processInstance) =>
            Task.FromResult(new Dictionary<string, object> { ["doubled"] = processInstance.GetVariableByName<int>("amount") * 2 });
    }
}
