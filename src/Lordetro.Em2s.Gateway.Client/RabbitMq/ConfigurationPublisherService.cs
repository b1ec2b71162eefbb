/*
 * Turns a connector-configuration request into an asynchronous bus message and returns an id the
 * caller can use to track it. The public method checks its argument synchronously and delegates to
 * a private async method. That method builds routing attributes, wraps them with the connector id
 * in an AsynchronousConnectorConfigurationRequestDto and publishes it with a fresh request id.
 */
using MassTransit;
using Microsoft.Extensions.Logging;

namespace Lordetro.Em2s.Gateway.Client.RabbitMq;

using DataRead;

/// <summary>
/// Publishes a specific configuration request in queue.
/// </summary>
public class ConfigurationPublisherService : IConfigurationPublisherService
{
    private readonly ILogger<ConfigurationPublisherService> logger;
    private readonly IPublishEndpoint publishEndpoint;

    public ConfigurationPublisherService(ILogger<ConfigurationPublisherService> logger, IPublishEndpoint publishEndpoint)
    {
        this.logger = logger;
        this.publishEndpoint = publishEndpoint;
    }

    /// <inheritdoc/>
    /// <exception cref="ArgumentNullException">request.</exception>
    public Task<PublishConfigurationRequestResponse> PublishConfigurationRequestAsync(PublishConfigurationRequest request, CancellationToken cancellationToken)
    {
        // Validating before the async call makes a null request throw straight to the caller
        // rather than inside the returned task.
        ArgumentNullException.ThrowIfNull(request);
        return this.PublishConfigurationRequestInternalAsync(request, cancellationToken);
    }

    private async Task<PublishConfigurationRequestResponse> PublishConfigurationRequestInternalAsync(PublishConfigurationRequest request, CancellationToken cancellationToken)
    {
        this.logger.LogDebug("Publishing ConfigurationRequest. ConnectorName: {ConnectorName} SourceAddress: {SourceAddress} DestinationAddress: {DestinationAddress}", request.ConfigurationRequest.ConnectorId, request.SourceAddress, request.DestinationAddress);

        // Create route envelope (Async requests)
        var correlationId = NewId.NextSequentialGuid();

        // The correlation, source and destination entries are what the send topology in
        // RabbitMqConfigurationExtensions reads to set the message correlation id and the RabbitMQ
        // routing key.
        var attributes = new HistoryDataReadAttributes();
        attributes.Set(AsynchronousHistoryDataReadRequestExtensions.CorrelationIdKey, correlationId);
        attributes.Set(AsynchronousHistoryDataReadRequestExtensions.SourceAddressKey, request.SourceAddress);
        attributes.Set(AsynchronousHistoryDataReadRequestExtensions.DestinationAddressKey, request.DestinationAddress);

        var configurationRequestRouteEnvelope = new AsynchronousConnectorConfigurationRequestDto(request.ConfigurationRequest.ConnectorId, attributes.ToDictionary());

        // Generated apart from the correlation id; this is the value handed back in
        // PublishConfigurationRequestResponse.
        var requestId = NewId.NextGuid();

        // Publish the message to queue
        await this.publishEndpoint.Publish(configurationRequestRouteEnvelope, context => context.RequestId = requestId, cancellationToken);

        return new PublishConfigurationRequestResponse(requestId);
    }
}
