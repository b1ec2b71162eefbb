/*
 * Takes compressed data-read responses off the bus, unpacks them into a DataReadResponseDto and
 * hands them to the data read response service, along with the envelope attributes and request id.
 * The steps match the configuration response consumer: log, decompress, wrap, then await
 * QueueAsync with the consume cancellation token.
 */
using MassTransit;
using Microsoft.Extensions.Logging;

namespace Lordetro.Em2s.Gateway.Client.RabbitMq;

using DataRead;

/// <summary>
/// Async Send consumer made to receive data read responses on the source gateway.
/// </summary>
public class AsynchronousDataReadResponseConsumer : IConsumer<AsynchronousDataReadResponseProtoBufEnvelope>
{
    private readonly ILogger<AsynchronousDataReadResponseConsumer> logger;
    private readonly IDataReadResponseService dataReadResponseService;

    public AsynchronousDataReadResponseConsumer(
        ILogger<AsynchronousDataReadResponseConsumer> logger,
        IDataReadResponseService dataReadResponseService)
    {
        this.logger = logger;
        this.dataReadResponseService = dataReadResponseService;
    }

    /// <inheritdoc />
    public async Task Consume(ConsumeContext<AsynchronousDataReadResponseProtoBufEnvelope> context)
    {
        logger.LogInformation("Received data read response message. RequestId: {RequestId} Message size: {MessageSize} bytes", context.RequestId, context.Message.CalculateSize());

        // Decompress the message
        var responseDto = await context.Message.Data!.DecompressMessageAsync<DataReadResponseDto>();
        // When decompression yields null the handler logs and returns normally, so the bus treats
        // the message as handled and nothing reaches the service.
        if (responseDto == null)
        {
            logger.LogError("Failed to decompress data read response message. RequestId: {RequestId}", context.RequestId);
            return;
        }

        var attributes = new HistoryDataReadAttributes(context.Message.Attributes, allowWrite: true);

        // Create DataReadResponseMessage and queue it
        var dataReadResponseMessage = new DataReadResponseMessage(context.RequestId, responseDto.Status!, responseDto.Data!, attributes);
        // Awaiting the queue keeps the message in progress until the service accepts it, so any
        // wait inside QueueAsync holds this consumer.
        await dataReadResponseService.QueueAsync(dataReadResponseMessage, context.CancellationToken);
    }
}
