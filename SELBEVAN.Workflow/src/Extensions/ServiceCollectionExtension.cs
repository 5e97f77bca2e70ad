/*
 * Registers the Camunda workflow services with dependency injection, driven by the "Camunda"
 * configuration section bound into a CamundaSettings instance. A named HttpClient carries the base
 * address and optional Basic credentials, each CamundaClient is created from that named client,
 * and the same settings object is also exposed as IOptions. All five workflow interfaces map to
 * CamundaWorkflowExternalService with scoped lifetime.
 */
using Camunda.Api.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using SELBEVAN.Workflow.Interfaces;
using SELBEVAN.Workflow.Models;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace SELBEVAN.Workflow.Extensions
{
    public static class ServiceCollectionExtension
    {
        private const string ClientName = "CamundaClient";

        public static IServiceCollection AddCamundaWorkflow(this IServiceCollection services,
            IConfiguration configuration)
        {
            var settings = new CamundaSettings();
            configuration.GetSection("Camunda").Bind(settings);

            // When the section disables the integration, this method registers nothing at all, not
            // even the settings.
            if (!settings.IsEnabled)
            {
                return services;
            }

            services.AddHttpClient(ClientName).ConfigureHttpClient(client =>
            {
                client.BaseAddress = new Uri(settings.Address);
                // Credentials are attached only when both login and password are non-blank; the
                // header value is "Basic " followed by the Base64 of the ASCII bytes of login, a
                // colon and password.
                if (!string.IsNullOrWhiteSpace(settings.Login) && !string.IsNullOrWhiteSpace(settings.Password))
                {
                    var auth = settings.Login + ":" + settings.Password;
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(Encoding.ASCII.GetBytes(auth)));
                }
            });

            // Transient, so every resolution builds a new CamundaClient over a client taken from
            // the factory.
            services.AddTransient(provider => CamundaClient.Create(provider.GetRequiredService<IHttpClientFactory>()
                .CreateClient(ClientName)));
            // TryAdd leaves any IOptions<CamundaSettings> registered earlier in place, so these
            // bound settings are used only if none exists.
            services.TryAddSingleton<IOptions<CamundaSettings>>(Options.Create(settings));

            // Each interface is a separate registration, so within one scope each interface
            // resolves its own CamundaWorkflowExternalService instance.
            services.AddScoped<IWorkflowDefinitionService, CamundaWorkflowExternalService>();
            services.AddScoped<IWorkflowDeploymentService, CamundaWorkflowExternalService>();
            services.AddScoped<IWorkflowProcessService, CamundaWorkflowExternalService>();
            services.AddScoped<IWorkflowExternalTaskService, CamundaWorkflowExternalService>();
            services.AddScoped<IWorkflowUserTaskService, CamundaWorkflowExternalService>();

            return services;
        }
    }
}
