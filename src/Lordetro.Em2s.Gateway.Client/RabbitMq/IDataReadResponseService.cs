/*
 * Contract for a queue of data-read response messages, added with QueueAsync and taken with
 * DequeueAsync.
 */
using Lordetro.Em2s.Gateway.DataRead;

namespace Lordetro.Em2s.Gateway.Client.RabbitMq
{
    public interface IDataReadResponseService
    {
        ValueTask QueueAsync(DataReadResponseMessage value, CancellationToken cancellationToken);
        Task<DataReadResponseMessage> DequeueAsync(CancellationToken cancellationToken);
    }
}
