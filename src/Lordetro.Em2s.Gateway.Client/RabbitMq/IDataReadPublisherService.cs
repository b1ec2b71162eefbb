/*
 * Contract for publishing a data-read request and returning a response that identifies it.
 */
using Lordetro.Em2s.Gateway.DataRead;

namespace Lordetro.Em2s.Gateway.Client.RabbitMq;

public interface IDataReadPublisherService
{
    Task<PublishDataReadRequestResponse> PublishDataReadRequestAsync(PublishDataReadRequest request, CancellationToken cancellationToken);
}
