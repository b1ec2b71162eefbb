/*
 * Sets up the RabbitMQ receive queue for data-read responses, one queue per gateway client
 * identifier. The identifier is validated in the constructor and used twice: as the suffix of the
 * queue name and as the routing key of a direct binding to the response envelope's exchange. Only
 * responses sent with that key land here.
 */
using MassTransit;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Lordetro.Em2s.Gateway.Client.Models.Options;

namespace Lordetro.Em2s.Gateway.Client.RabbitMq;

using DataRead;

/// <summary>
/// Async Consumer definition to receive data reads responses on the source gateway
/// Define here the queue and the consumers concurrency.
/// </summary>
public class AsynchronousDataReadResponseConsumerDefinition : ConsumerDefinition<AsynchronousDataReadResponseConsumer>
{
    private readonly ILogger<AsynchronousDataReadResponseConsumerDefinition> logger;
    private readonly IOptions<GatewayClientOptions> options;

    public AsynchronousDataReadResponseConsumerDefinition(
        ILogger<AsynchronousDataReadResponseConsumerDefinition> logger,
        IOptions<GatewayClientOptions> options)
    {
        this.logger = logger;
        this.options = options;

        if (string.IsNullOrEmpty(options.Value.Identifier))
        {
            throw new InvalidOperationException("No identifier found in GatewayClient configuration");
        }

        // With Identifier "gw1" this yields gateway.client.async.dr_consumer.gw1, distinct from
        // the configuration response queue of the same client.
        EndpointName = $"gateway.client.async.dr_consumer.{this.options.Value.Identifier}";
    }

    /// <inheritdoc />
    protected override void ConfigureConsumer(IReceiveEndpointConfigurator endpointConfigurator, IConsumerConfigurator<AsynchronousDataReadResponseConsumer> consumerConfigurator, IRegistrationContext context)
    {
        endpointConfigurator.ConfigureConsumeTopology = false;

        if (endpointConfigurator is not IRabbitMqReceiveEndpointConfigurator rabbitMqEndpointConfigurator)
        {
            return;
        }

        // Lazy mode asks RabbitMQ to hold queued messages on disk. The direct exchange type must
        // match how the exchange is declared elsewhere, since RabbitMQ refuses to redeclare an
        // exchange with another type.
        rabbitMqEndpointConfigurator.SetQueueArgument("x-queue-mode", "lazy");
        rabbitMqEndpointConfigurator.Bind<AsynchronousDataReadResponseProtoBufEnvelope>(e =>
        {
            e.RoutingKey = options.Value.Identifier;
            e.ExchangeType = "direct";
        });
    }
}
