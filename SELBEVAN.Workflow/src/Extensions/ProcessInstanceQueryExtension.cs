/*
 * Fills a Camunda process-instance query so it matches only active instances of one definition key
 * and business key, optionally narrowed to a tenant, and returns the same query object for
 * chaining.
 */
using Camunda.Api.Client.ProcessInstance;

namespace SELBEVAN.Workflow.Extensions
{
    public static class ProcessInstanceQueryExtension
    {
        public static ProcessInstanceQuery PrepareQuery(this ProcessInstanceQuery query,
            string definitionKey,
            string businessKey,
            string tenant)
        {
            // A null, empty or whitespace tenant adds no tenant filter.
            if (!string.IsNullOrWhiteSpace(tenant))
            {
                query.TenantIds.Add(tenant);
            }

            query.ProcessDefinitionKey = definitionKey;
            query.BusinessKey = businessKey;
            query.Active = true;
            return query;
        }
    }
}
