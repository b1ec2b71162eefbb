/*
 * Wraps MassTransit request clients to send gateway requests and await their replies. The requests
 * cover history data reads, subscriptions, connector configuration and configuration info, and the
 * list of registered connectors. Each operation has an overload taking ClientOptions and a
 * shorthand that takes only a target instance key and builds ClientOptions from it. Every send
 * goes through a shared pipe callback that sets the routing key and, unless compression is
 * disabled, adds a header requesting gzip plus MessagePack. Data reads accept either a plain reply
 * or a ProtoBuf envelope that is decoded locally.
 */
using System.Diagnostics.CodeAnalysis;
using MassTransit;
using Lordetro.Em2s.Gateway.DataRead;

namespace Lordetro.Em2s.Gateway.Client.RabbitMq;

[ExcludeFromCodeCoverage(Justification = "Fully tested through integration tests")]
public class RabbitMqDataReadClient
{
    private readonly IRequestClient<HistoryDataReadRequestDto> dataReadClient;
    private readonly IRequestClient<ConnectorConfigurationRequestDto> dataReadConfigurationClient;
    private readonly IRequestClient<SubscriberDetailsDto> subscriptionClient;
    private readonly IRequestClient<ConnectorConfigurationInfoRequestDto> dataReadConfigurationInfoClient;
    private readonly IRequestClient<RegisteredConnectorsRequestDto> registeredConnectorsClient;

    public RabbitMqDataReadClient(IRequestClient<HistoryDataReadRequestDto> dataReadClient,
        IRequestClient<ConnectorConfigurationRequestDto> dataReadConfigurationClient,
        IRequestClient<SubscriberDetailsDto> subscriptionClient,
        IRequestClient<ConnectorConfigurationInfoRequestDto> dataReadConfigurationInfoClient, IRequestClient<RegisteredConnectorsRequestDto> registeredConnectorsClient)
    {
        this.dataReadClient = dataReadClient;
        this.dataReadConfigurationClient = dataReadConfigurationClient;
        this.subscriptionClient = subscriptionClient;
        this.dataReadConfigurationInfoClient = dataReadConfigurationInfoClient;
        this.registeredConnectorsClient = registeredConnectorsClient;
    }

    public async Task<DataReadResponseDto> ReadDataAsync(HistoryDataReadRequestDto request, ClientOptions clientOptions, CancellationToken cancellationToken = default)
    {
        // Asks for either of two reply types, so the responder may answer with a plain DTO or with
        // a ProtoBuf envelope; the branches below tell them apart.
        var response = await this.dataReadClient.GetResponse<DataReadResponseProtoBufEnvelope, DataReadResponseDto>(request, GetConfigurator<HistoryDataReadRequestDto>(clientOptions), cancellationToken);

        if (response.Is(out Response<DataReadResponseDto>? typedDataResponse))
        {
            // A plain reply is returned without further decoding.
            return typedDataResponse.Message;
        }
        else if (response.Is(out Response<DataReadResponseProtoBufEnvelope>? protobufEnvelopeResponse))
        {
            // Data holds the DTO in ProtoBuf form and is deserialized into it here.
            return protobufEnvelopeResponse.Message.Data!.ProtoDeserialize<DataReadResponseDto>();
        }
        else
        {
            // Reached only when the reply matches neither of the requested types.
            throw new NotSupportedException("Response type not supported.");
        }
    }

    /// <summary>
    /// Only the target instance key is set here, so the other ClientOptions members, including the
    /// compression setting, keep their defaults.
    /// </summary>
    public Task<DataReadResponseDto> ReadDataAsync(HistoryDataReadRequestDto request, string? targetInstanceKey, CancellationToken cancellationToken = default)
    {
        return this.ReadDataAsync(request, new ClientOptions()
        {
            TargetInstanceKey = targetInstanceKey
        }, cancellationToken);
    }

    /// <summary>
    /// Expects a single reply type, unlike ReadDataAsync.
    /// </summary>
    public async Task<SubscriptionResponseDto> SubscribeAsync(SubscriberDetailsDto subscriberDetails, ClientOptions clientOptions, CancellationToken cancellationToken = default)
    {
        var response = await this.subscriptionClient.GetResponse<SubscriptionResponseDto>(subscriberDetails, GetConfigurator<SubscriberDetailsDto>(clientOptions), cancellationToken);

        return response.Message;
    }

    public Task<SubscriptionResponseDto> SubscribeAsync(SubscriberDetailsDto subscriberDetails, string? targetInstanceKey, CancellationToken cancellationToken = default)
    {
        return this.SubscribeAsync(subscriberDetails, new ClientOptions()
        {
            TargetInstanceKey = targetInstanceKey
        }, cancellationToken);
    }

    public async Task<ConnectorConfigurationResponseDto> GetConfigurationAsync(ConnectorConfigurationRequestDto request, ClientOptions clientOptions, CancellationToken cancellationToken = default)
    {
        var response = await this.dataReadConfigurationClient.GetResponse<ConnectorConfigurationResponseDto>(request, GetConfigurator<ConnectorConfigurationRequestDto>(clientOptions), cancellationToken);

        return response.Message;
    }

    public Task<ConnectorConfigurationResponseDto> GetConfigurationAsync(ConnectorConfigurationRequestDto request, string? targetInstanceKey, CancellationToken cancellationToken = default)
    {
        return this.GetConfigurationAsync(request, new ClientOptions()
        {
            TargetInstanceKey = targetInstanceKey
        }, cancellationToken);
    }

    public async Task<ConnectorConfigurationInfoResponseDto> GetConfigurationInfoAsync(ConnectorConfigurationInfoRequestDto request, ClientOptions clientOptions, CancellationToken cancellationToken = default)
    {
        var response = await this.dataReadConfigurationInfoClient.GetResponse<ConnectorConfigurationInfoResponseDto>(request, GetConfigurator<ConnectorConfigurationInfoRequestDto>(clientOptions), cancellationToken);

        return response.Message;
    }

    public Task<ConnectorConfigurationInfoResponseDto> GetConfigurationInfoAsync(ConnectorConfigurationInfoRequestDto request, string? targetInstanceKey, CancellationToken cancellationToken = default)
    {
        return this.GetConfigurationInfoAsync(request, new ClientOptions()
        {
            TargetInstanceKey = targetInstanceKey
        }, cancellationToken);
    }

    public async Task<RegisteredConnectorsResponse> GetRegisteredConnectorsAsync(ClientOptions clientOptions, CancellationToken cancellationToken = default)
    {
        // Built with the parameterless constructor; where it goes is decided by the routing key
        // that the pipe callback sets.
        var request = new RegisteredConnectorsRequestDto();

        var response = await this.registeredConnectorsClient.GetResponse<RegisteredConnectorsResponse>(request, GetConfigurator<RegisteredConnectorsRequestDto>(clientOptions), cancellationToken);

        return response.Message;
    }

    public Task<RegisteredConnectorsResponse> GetRegisteredConnectorsAsync(string? targetInstanceKey, CancellationToken cancellationToken = default)
    {
        return this.GetRegisteredConnectorsAsync(new ClientOptions()
        {
            TargetInstanceKey = targetInstanceKey
        }, cancellationToken);
    }

    /// <summary>
    /// Returns a callback rather than a configured pipe. The captured clientOptions are read only
    /// when the execute filter runs, so changes made to them before sending still apply.
    /// </summary>
    private static RequestPipeConfiguratorCallback<TRequest> GetConfigurator<TRequest>(ClientOptions clientOptions) where TRequest : class => config =>
    {
        config.UseExecute(context =>
        {
            // The target instance key becomes the message routing key; the shorthand overloads may
            // pass null, which is forwarded unchanged.
            context.SetRoutingKey(clientOptions.TargetInstanceKey);

            if (!clientOptions.DisableCompression)
            {
                // Advertises the compression the reply may use, in the header value shown; when
                // DisableCompression is set, no such header is sent.
                context.Headers.Set("Accept-Gateway-Compression", "Gzip+MessagePack");
            }
        });
    };
}
