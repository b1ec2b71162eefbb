/*
 * Configures how request messages leave the bus: which correlation id and routing key they carry,
 * which exchange type their exchanges use, and which serializer encodes them. Both asynchronous
 * request types take these values from their own attribute dictionaries. A publisher must
 * therefore fill the correlation and destination entries before publishing, as
 * ConfigurationPublisherService does.
 */
using MassTransit;
using Microsoft.Extensions.DependencyInjection;
using Lordetro.Em2s.Gateway.Serializer.GzipMessagePack.Configuration;

namespace Lordetro.Em2s.Gateway.Client.RabbitMq;

using DataRead;

/// <summary>
/// Helpers extension for RabbitMq configuration.
/// </summary>
public static class RabbitMqConfigurationExtensions
{
    /// <summary>
    /// Apply configuration on RabbitMqBusFactoryConfigurator.
    /// </summary>
    /// <param name="configurator">The configurator.</param>
    public static void ConfigureMessageTopology(this IRabbitMqBusFactoryConfigurator configurator)
    {
        configurator.Send<AsynchronousHistoryDataReadRequestDto>(x =>
        {
            x.UseCorrelationId(context =>
            {
                // A missing or unparseable correlation entry yields Guid.Empty instead of failing
                // the send.
                if (context.Attributes.TryGetValue(AsynchronousHistoryDataReadRequestExtensions.CorrelationIdKey.Key, out var correlationId)
                    && Guid.TryParse(correlationId, out var guid))
                {
                    return guid;
                }
                else
                {
                    return default;
                }
            });
            // The destination address becomes the routing key, so with a direct exchange the
            // message reaches only queues bound with exactly that key; a destination of "gw2" goes
            // to queues bound with "gw2".
            x.UseRoutingKeyFormatter(context => context.Message.Attributes[AsynchronousHistoryDataReadRequestExtensions.DestinationAddressKey.Key]);
        });

        configurator.Send<AsynchronousConnectorConfigurationRequestDto>(x =>
        {
            x.UseCorrelationId(context =>
            {
                if (context.Attributes.TryGetValue(AsynchronousHistoryDataReadRequestExtensions.CorrelationIdKey.Key, out var correlationId)
                    && Guid.TryParse(correlationId, out var guid))
                {
                    return guid;
                }
                else
                {
                    return default;
                }
            });
            x.UseRoutingKeyFormatter(context => context.Message.Attributes[AsynchronousHistoryDataReadRequestExtensions.DestinationAddressKey.Key]);
        });

        // Direct exchanges route by exact routing-key match, which is what lets the routing keys
        // above select a single destination.
        configurator.Publish<AsynchronousHistoryDataReadRequestDto>(x => x.ExchangeType = "direct");
        configurator.Publish<HistoryDataReadRequestDto>(x => x.ExchangeType = "direct");
        configurator.Publish<ConnectorConfigurationRequestDto>(x => x.ExchangeType = "direct");
        configurator.Publish<AsynchronousConnectorConfigurationRequestDto>(x => x.ExchangeType = "direct");
        configurator.Publish<ConnectorConfigurationInfoRequestDto>(x => x.ExchangeType = "direct");
        configurator.Publish<SubscriberDetailsDto>(x => x.ExchangeType = "direct");
        configurator.Publish<RegisteredConnectorsRequestDto>(x => x.ExchangeType = "direct");

        configurator.UseGzipMessagePackSerializer(false);
    }
}
