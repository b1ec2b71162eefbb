/*
 * Contract for publishing a configuration request and getting back a
 * PublishConfigurationRequestResponse for it.
 */
using Lordetro.Em2s.Gateway.DataRead;

namespace Lordetro.Em2s.Gateway.Client.RabbitMq
{
    public interface IConfigurationPublisherService
    {
        Task<PublishConfigurationRequestResponse> PublishConfigurationRequestAsync(PublishConfigurationRequest request, CancellationToken cancellationToken);
    }
}
