/*
 * Runs a background loop that polls the workflow engine for external tasks and completes them with
 * registered handlers. StartAsync launches the loop on a private cancellation source, and
 * StopAsync cancels it and waits for the loop or the host's stop token. Each pass fetches a batch
 * for the shared tenant codes, using the handler class names as topics. It runs the handler whose
 * class name equals each task's topic and completes the task with the variables that handler
 * returns.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using SELBEVAN.Workflow.Interfaces;
using Camunda.Api.Client;
using SELBEVAN.Workflow.TaskWorker.Interfaces;
using SELBEVAN.Workflow.TaskWorker.Models;
using SELBEVAN.Workflow.Models;

namespace SELBEVAN.Workflow.TaskWorker
{
    /// <summary>
    /// Сервиса проверки и выполнения задач бизнес-процессов
    /// </summary>
    public class ExternalTaskHostedService : IHostedService
    {
        private readonly IWorkflowExternalTaskService _externalTaskService;
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<ExternalTaskHostedService> _logger;
        private readonly IExternalTaskCollection _taskCollection;
        private readonly WorkflowTenants _tenants;
        private readonly CamundaSettings _settings;

        /// <summary>
        /// Owned by the service and separate from the host's tokens; only StopAsync cancels it.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Null until StartAsync runs, so StopAsync returns at once if the service never started.
        /// </summary>
        private Task _executionTask;

        public ExternalTaskHostedService(
            IWorkflowExternalTaskService externalTaskService,
            IExternalTaskCollection taskCollection,
            WorkflowTenants tenants,
            IOptions<CamundaSettings> settings,
            IServiceProvider serviceProvider,
            ILogger<ExternalTaskHostedService> logger)
        {
            _externalTaskService = externalTaskService;
            _taskCollection = taskCollection;
            _tenants = tenants;
            _serviceProvider = serviceProvider;
            _logger = logger;

            // Taken once here, so every pass uses the same fetch count and wait time.
            _settings = settings.Value;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Запускает бесконечный цикл проверки задач. Проверка прекращается, если запрошена остановка сервиса.
        /// </summary>
        /// <param name="cancellationToken">Generic signal for cancellation requests.</param>
        /// <returns><see cref="Task"/> that represents a task.</returns>
        public Task StartAsync(CancellationToken cancellationToken)
        {
            // DoWork hands back its task at its first incomplete await and keeps looping in the
            // background; the host token passed in is not used.
            _executionTask = DoWork(_cancellationTokenSource.Token);
            _logger.LogInformation("Workflow external task worker started.");

            // If the loop has already ended, its task is returned so the host sees its fault or
            // cancellation.
            if (_executionTask.IsCompleted)
            {
                return _executionTask;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Останавливает задачу сервиса и ожидает завершения его работы.
        /// </summary>
        /// <param name="cancellationToken">Generic signal for cancellation requests.</param>
        /// <returns><see cref="Task"/> that represents a task.</returns>
        public async Task StopAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Stopping workflow worker.");

            if (_executionTask is null)
            {
                return;
            }

            try
            {
                _cancellationTokenSource.Cancel();
            }
            finally
            {
                // Cancelling wakes the loop's pending delay, which ends the loop as a cancelled
                // task. The infinite delay finishes only when the host's token fires, and WhenAny
                // does not rethrow the loop's outcome.
                await Task.WhenAny(_executionTask, Task.Delay(Timeout.Infinite, cancellationToken));
            }
        }

        /// <summary>
        /// Проверяет получение необработанных задач для инстансов бизнес-процессов.
        /// </summary>
        private async Task DoWork(CancellationToken cancellationToken)
        {
            // The token is checked only between passes; a cancel during a pass is seen by the
            // closing delay.
            while (!cancellationToken.IsCancellationRequested)
            {
                // The finally runs after every pass, including both continue branches, so an empty
                // tenant list or an empty batch still waits before retrying. On cancellation the
                // delay throws out of the loop past both catches.
                try
                {
                    try
                    {
                        // The shared list is read on each pass, so codes added later take effect
                        // on the next pass.
                        if (_tenants.Tenants.Count == 0)
                        {
                            _logger.LogTrace("No customer codes to use as workflow tenants. Skip work.");
                            continue;
                        }

                        _logger.LogTrace("Reading external tasks from workflow engine.");

                        // Tenant codes are passed as tenants and registered handler type names as
                        // topics, so a topic name has to match a handler class name exactly.
                        var externalTasks = await _externalTaskService.GetExternalTasks(
                            tenants: _tenants.Tenants,
                            topics: _taskCollection.Types.Select(t => t.Name).ToList(),
                            fetchCount: _settings.DefaultFetchCount);

                        if (!externalTasks.Any())
                        {
                            _logger.LogTrace("Not workflow tasks was found. Sleeping for {time}.", _settings.ExternalTaskFetchWaitTime);
                            continue;
                        }

                        // Each task has its own try, so one failure is logged and the rest of the
                        // batch still runs.
                        foreach (var externalTask in externalTasks)
                        {
                            try
                            {
                                _logger.LogTrace("Processing task {topic} with id {id}", externalTask.TopicName, externalTask.Id);

                                // SingleOrDefault throws if two registered types share a class
                                // name, such as one handler registered twice; the catch below logs
                                // it.
                                var handlerType = _taskCollection.Types.SingleOrDefault(t => t.Name == externalTask.TopicName);
                                if (handlerType is null)
                                {
                                    throw new InvalidOperationException($"Unable to find task by topic {externalTask.TopicName}.");
                                }

                                // The collection only lists the type; it must also be registered
                                // with the service provider, or this call throws.
                                var handler = (IExternalTaskHandler)_serviceProvider.GetRequiredService(handlerType);
                                // Each engine variable is reduced to its raw value under its name.
                                var result = await handler.Handle(
                                    taskKey: externalTask.TopicName,
                                    processInstance: new ProcessInstanceData
                                    {
                                        Id = externalTask.ProcessInstanceId,
                                        BusinessKey = externalTask.BusinessKey,
                                        Variables = externalTask.Variables
                                            .ToDictionary(
                                                keySelector: pairs => pairs.Key,
                                                elementSelector: pairs => pairs.Value.Value),
                                        DefinitionId = externalTask.ProcessDefinitionId,
                                        DefinitionKey = externalTask.ProcessDefinitionKey,
                                        TenantId = externalTask.TenantId
                                    });

                                _logger.LogTrace("External task {topic} with id {id} was processed without errors.", externalTask.TopicName, externalTask.Id);

                                // Completion is sent only after Handle succeeds; a failed task is
                                // only logged and not completed, and so is a refused completion.
                                if (!await _externalTaskService.CompleteExternalTask(externalTask.Id, result))
                                {
                                    throw new InvalidOperationException($"Unable to complete task {externalTask.Id}.");
                                }

                                _logger.LogTrace("Task {topic} with id {id} was completed.", externalTask.TopicName, externalTask.Id);
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, "Error while processing workflow task.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Fetch failures land here, and the pass still ends with the delay.
                        _logger.LogError(ex, "Error while retrieving workflow task.");
                    }
                }
                finally
                {
                    await Task.Delay(_settings.ExternalTaskFetchWaitTime, cancellationToken);
                }
            }
        }
    }
}
