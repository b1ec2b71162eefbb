using System.Threading.Channels;
using Lordetro.Em2s.Gateway.DataRead;

namespace Lordetro.Em2s.Gateway.Client.RabbitMq;

/// <summary>
/// This class provides an interface for queuing and dequeuing configuration responses in a distributed system using RabbitMq.
/// Internally, it uses a bounded channel to store and retrieve responses asynchronously.
/// </summary>
public sealed class ConfigurationResponseService : IConfigurationResponseService
{
    private readonly Channel<ConfigurationResponseMessage> channel;

    public ConfigurationResponseService()
    {
        // With 100 responses waiting, QueueAsync blocks the writer instead of dropping any.
        // Several consumers may write, but only one caller may read at a time.
        var channelOptions = new BoundedChannelOptions(100)
        {
            FullMode = BoundedChannelFullMode.Wait,
            SingleReader = true,
            SingleWriter = false
        };

        channel = Channel.CreateBounded<ConfigurationResponseMessage>(channelOptions);
    }

    /// <inheritdoc />
    public async ValueTask QueueAsync(ConfigurationResponseMessage value, CancellationToken cancellationToken)
    {
        await channel.Writer.WriteAsync(value, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<ConfigurationResponseMessage> DequeueAsync(CancellationToken cancellationToken)
    {
        // Waits until a response arrives; a cancelled token ends the wait with
        // OperationCanceledException.
        return await channel.Reader.ReadAsync(cancellationToken);
    }
}
