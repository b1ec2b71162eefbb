/*
 * Takes compressed connector-configuration responses off the bus, unpacks them and hands them to
 * the configuration response queue for a single reader. Consume logs the arrival, decompresses the
 * envelope payload, wraps the payload and envelope attributes in a ConfigurationResponseMessage
 * and awaits QueueAsync. The bounded channel behind ConfigurationResponseService makes that await
 * wait while 100 responses are unread.
 */
using MassTransit;
using Microsoft.Extensions.Logging;

namespace Lordetro.Em2s.Gateway.Client.RabbitMq;

using DataRead;

/// <summary>
/// Async Send consumer made to receive configuration responses on the source gateway.
/// </summary>
public class AsynchronousConfigurationResponseConsumer : IConsumer<AsynchronousConnectorConfigurationResponseEnvelope>
{
    private readonly ILogger<AsynchronousConfigurationResponseConsumer> logger;
    private readonly IConfigurationResponseService configurationResponseService;

    public AsynchronousConfigurationResponseConsumer(
        ILogger<AsynchronousConfigurationResponseConsumer> logger,
        IConfigurationResponseService configurationResponseService)
    {
        this.logger = logger;
        this.configurationResponseService = configurationResponseService;
    }

    /// <inheritdoc />
    public async Task Consume(ConsumeContext<AsynchronousConnectorConfigurationResponseEnvelope> context)
    {
        this.logger.LogInformation("Received connector configuration response message. RequestId: {RequestId} Message size: {MessageSize} bytes", context.RequestId, context.Message.CalculateSize());

        // Decompress the message
        var responseDto = await context.Message.Data!.DecompressMessageAsync<AsynchronousConnectorConfigurationResponseDto>();
        // A null result ends handling with an error log and without throwing, so nothing is queued
        // for this response.
        if (responseDto == null)
        {
            this.logger.LogError("Failed to decompress connector configuration response message. RequestId: {RequestId}", context.RequestId);
            return;
        }

        var attributes = new HistoryDataReadAttributes(context.Message.Attributes, allowWrite: true);

        // Create ConfigurationResponseMessage and queue it
        var configurationResponseMessage = new ConfigurationResponseMessage(context.RequestId, responseDto.Status!, responseDto.Configuration!, attributes);
        // The consume token is passed so that a bus shutdown can cancel a write still waiting for
        // room in the channel.
        await configurationResponseService.QueueAsync(configurationResponseMessage, context.CancellationToken);
    }
}
