/*
 * Holds data-read response messages in a bounded in-memory queue of 100 entries, where any number
 * of writers add messages and a single reader takes them in order.
 */
using System.Threading.Channels;
using Lordetro.Em2s.Gateway.DataRead;

namespace Lordetro.Em2s.Gateway.Client.RabbitMq
{
    public sealed class DataReadResponseService : IDataReadResponseService
    {
        private readonly Channel<DataReadResponseMessage> channel;

        public DataReadResponseService()
        {
            // In Wait mode, a write to a full queue pauses until the reader frees a slot or the
            // token is cancelled, so no message is dropped.
            var options = new BoundedChannelOptions(capacity: 100)
            {
                FullMode = BoundedChannelFullMode.Wait,
                SingleReader = true,
                SingleWriter = false
            };

            this.channel = Channel.CreateBounded<DataReadResponseMessage>(options);
        }

        public async ValueTask QueueAsync(DataReadResponseMessage value, CancellationToken cancellationToken)
        {
            await this.channel.Writer.WriteAsync(value, cancellationToken);
        }

        public async Task<DataReadResponseMessage> DequeueAsync(CancellationToken cancellationToken)
        {
            return await this.channel.Reader.ReadAsync(cancellationToken);
        }
    }
}
