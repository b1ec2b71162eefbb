/*
 * Names and binds the receive queue for connector-configuration responses, so that each gateway
 * client gets its own queue and receives only responses addressed to its identifier. The
 * constructor rejects an empty identifier and derives the queue name from it. ConfigureConsumer
 * then replaces the default consume topology with a direct binding keyed by that identifier.
 */
using MassTransit;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Lordetro.Em2s.Gateway.Client.Models.Options;

namespace Lordetro.Em2s.Gateway.Client.RabbitMq;

using DataRead;

/// <summary>
/// Async Consumer definition to receive configuration responses on the source gateway
/// Define here the queue and the consumers concurrency.
/// </summary>
public class AsynchronousConfigurationResponseConsumerDefinition : ConsumerDefinition<AsynchronousConfigurationResponseConsumer>
{
    private readonly ILogger<AsynchronousConfigurationResponseConsumerDefinition> logger;
    private readonly IOptions<GatewayClientOptions> options;

    public AsynchronousConfigurationResponseConsumerDefinition(
        ILogger<AsynchronousConfigurationResponseConsumerDefinition> logger,
        IOptions<GatewayClientOptions> options)
    {
        // Checked first because the identifier feeds both the queue name and the routing key; with
        // Identifier "gw1" the queue is gateway.client.async.config_consumer.gw1.
        if (string.IsNullOrEmpty(options.Value.Identifier))
        {
            throw new InvalidOperationException("No identifier found in GatewayClient configuration");
        }

        this.logger = logger;
        this.options = options;

        EndpointName = $"gateway.client.async.config_consumer.{this.options.Value.Identifier}";
    }

    /// <inheritdoc />
    protected override void ConfigureConsumer(IReceiveEndpointConfigurator endpointConfigurator, IConsumerConfigurator<AsynchronousConfigurationResponseConsumer> consumerConfigurator, IRegistrationContext context)
    {
        // Turning off the automatic binding leaves the direct binding below as the only route into
        // the queue; on a transport other than RabbitMQ the method returns after this step.
        endpointConfigurator.ConfigureConsumeTopology = false;

        if (endpointConfigurator is not IRabbitMqReceiveEndpointConfigurator rabbitMqEndpointConfigurator)
        {
            return;
        }

        rabbitMqEndpointConfigurator.SetQueueArgument("x-queue-mode", "lazy");
        rabbitMqEndpointConfigurator.Bind<AsynchronousConnectorConfigurationResponseEnvelope>(e =>
        {
            e.RoutingKey = options.Value.Identifier;
            e.ExchangeType = "direct";
        });
    }
}
