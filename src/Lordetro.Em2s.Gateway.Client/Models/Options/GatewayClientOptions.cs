namespace Lordetro.Em2s.Gateway.Client.Models.Options;

/// <summary>
/// Gateway client options, bound from the "GatewayClient" configuration section.
/// </summary>
public class GatewayClientOptions
{
    /// <summary>
    /// Gets or sets the identifier of this client: it names its queues and routes the asynchronous responses to it.
    /// </summary>
    public string Identifier { get; set; } = string.Empty;
}
