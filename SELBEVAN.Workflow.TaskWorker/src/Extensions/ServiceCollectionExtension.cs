/*
 * Adds the workflow services, then registers one task collection as a singleton together with a
 * shared tenant list and the polling hosted service.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SELBEVAN.Workflow.Extensions;
using SELBEVAN.Workflow.TaskWorker.Interfaces;
using SELBEVAN.Workflow.TaskWorker.Models;

namespace SELBEVAN.Workflow.TaskWorker.Extensions
{
    /// <summary>
    /// Методы расширения для класса <see cref="ExternalTaskHostedService"/>
    /// </summary>
    public static class ServiceCollectionExtension
    {
        /// <summary>
        /// Регистрирует клиента, получающего задачи бизнес-процессов по pull-схеме
        /// </summary>
        public static IExternalTaskCollection RegisterCamundaExternalTaskWorker(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddCamundaWorkflow(configuration);

            var taskCollection = new ExternalTaskCollection();
            services.AddSingleton<IExternalTaskCollection>(taskCollection);
            services.AddSingleton<WorkflowTenants>();
            services.AddHostedService<ExternalTaskHostedService>();

            // The same instance is returned, so handler types the caller registers on it
            // afterwards are seen by the worker.
            return taskCollection;
        }
    }
}
