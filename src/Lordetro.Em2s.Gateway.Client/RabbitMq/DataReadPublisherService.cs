/*
 * Publishes an asynchronous history data-read request on the message bus and gives the caller an
 * identifier for it. The public method checks its argument and hands off to an inner async method.
 * That method builds attributes holding a new correlation identifier and the source and
 * destination addresses. It wraps them with the connector name and measure requests into a DTO,
 * then publishes it with a separately generated request identifier, which it returns.
 */
using Microsoft.Extensions.Logging;
using MassTransit;
using Lordetro.Em2s.Gateway.DataRead;

namespace Lordetro.Em2s.Gateway.Client.RabbitMq
{
    public class DataReadPublisherService : IDataReadPublisherService
    {
        private readonly ILogger<DataReadPublisherService> logger;
        private readonly IPublishEndpoint publishEndpoint;

        public DataReadPublisherService(ILogger<DataReadPublisherService> logger, IPublishEndpoint publishEndpoint)
        {
            this.logger = logger;
            this.publishEndpoint = publishEndpoint;
        }

        /// <summary>
        /// Not marked async, so a null request throws at the call itself rather than inside the
        /// returned task.
        /// </summary>
        public Task<PublishDataReadRequestResponse> PublishDataReadRequestAsync(PublishDataReadRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request);

            return PublishDataReadRequestInternalAsync(request, cancellationToken);
        }

        private async Task<PublishDataReadRequestResponse> PublishDataReadRequestInternalAsync(PublishDataReadRequest request, CancellationToken cancellationToken)
        {
            this.logger.LogDebug("Publishing DataReadRequest. ConnectorName: {ConnectorName} SourceAddress: {SourceAddress} DestinationAddress: {DestinationAddress}",
                request.ConnectorName, request.SourceAddress, request.DestinationAddress);

            var correlationId = NewId.NextSequentialGuid();

            var attributes = new HistoryDataReadAttributes();

            attributes.Set(AsynchronousHistoryDataReadRequestExtensions.CorrelationIdKey, correlationId);
            attributes.Set(AsynchronousHistoryDataReadRequestExtensions.SourceAddressKey, request.SourceAddress);
            attributes.Set(AsynchronousHistoryDataReadRequestExtensions.DestinationAddressKey, request.DestinationAddress);

            var message = new AsynchronousHistoryDataReadRequestDto(request.ConnectorName, request.MeasureRequests, attributes.ToDictionary());

            // The caller receives this request identifier, not the correlation identifier stored
            // in the attributes, and the two are different values.
            var requestId = NewId.NextGuid();

            await this.publishEndpoint.Publish(message, context => context.RequestId = requestId, cancellationToken);

            return new PublishDataReadRequestResponse(requestId);
        }
    }
}
