// Stand-in for the Camunda.Api.Client library: message correlation (see CamundaClient.cs).
namespace Camunda.Api.Client.Message;

public class MessageService(RestClient rest)
{
    public Task DeliverMessage(CorrelationMessage message) => rest.Post<object>("message", message);
}

public class CorrelationMessage
{
    public string MessageName { get; set; }

    public string BusinessKey { get; set; }

    public string TenantId { get; set; }

    public Dictionary<string, VariableValue> CorrelationKeys { get; set; } = new();

    public Dictionary<string, VariableValue> ProcessVariables { get; set; } = new();
}
