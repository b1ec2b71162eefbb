/*
 * Contract for a queue of configuration response messages: QueueAsync adds one and DequeueAsync
 * takes one asynchronously.
 */
using Lordetro.Em2s.Gateway.DataRead;

namespace Lordetro.Em2s.Gateway.Client.RabbitMq
{
    public interface IConfigurationResponseService
    {
        ValueTask QueueAsync(ConfigurationResponseMessage value, CancellationToken cancellationToken);
        Task<ConfigurationResponseMessage> DequeueAsync(CancellationToken cancellationToken);
    }
}
