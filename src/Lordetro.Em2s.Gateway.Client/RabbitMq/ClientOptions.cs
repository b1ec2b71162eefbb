namespace Lordetro.Em2s.Gateway.Client.RabbitMq;

/// <summary>
/// Client options
/// </summary>
public record ClientOptions
{
    /// <summary>
    /// Gets the TargetInstanceKey is used in Active/Active / Active/Standby mode to select target instance (prefix of queue name)..
    /// </summary>
    public required string TargetInstanceKey { get; init; }

    /// <summary>
    /// Gets a value indicating whether compression should be disabled for messaging.
    /// </summary>
    public bool DisableCompression { get; init; }
}
