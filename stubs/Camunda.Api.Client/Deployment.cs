// Stand-in for the Camunda.Api.Client library: deployments (see CamundaClient.cs).
namespace Camunda.Api.Client.Deployment;

public class DeploymentService(RestClient rest)
{
    /// <summary>
    /// Sends the resources as one multipart/form-data deployment; unset fields are not sent.
    /// </summary>
    public Task<Deployment> Create(string deploymentName, bool enableDuplicateFiltering, bool deployChangedOnly,
        string deploymentSource, string tenantId, params ResourceDataContent[] resources)
    {
        var form = new MultipartFormDataContent();
        var fields = new Dictionary<string, string>
        {
            ["deployment-name"] = deploymentName,
            ["enable-duplicate-filtering"] = RestClient.Lower(enableDuplicateFiltering),
            ["deploy-changed-only"] = RestClient.Lower(deployChangedOnly),
            ["deployment-source"] = deploymentSource,
            ["tenant-id"] = tenantId
        };
        foreach (var field in fields.Where(f => f.Value != null))
        {
            form.Add(new StringContent(field.Value), field.Key);
        }

        foreach (var resource in resources)
        {
            form.Add(new StreamContent(resource.Stream), resource.FileName, resource.FileName);
        }

        return rest.Send<Deployment>(HttpMethod.Post, "deployment/create", form);
    }
}

public class ResourceDataContent(Stream stream, string fileName)
{
    public Stream Stream { get; } = stream;

    public string FileName { get; } = fileName;
}

public class Deployment
{
    public string Id { get; set; }

    public string Name { get; set; }
}
