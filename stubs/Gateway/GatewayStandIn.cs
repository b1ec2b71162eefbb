// Stand-in for the EM2S gateway server (the maker's server, which can't be had here). It answers the library's requests
// over RabbitMQ, as the instance named by Gateway:InstanceKey and at the asynchronous address Gateway:Address, and over
// HTTP at Urls, from the data file Gateway:DataFile (settings in appsettings.json).
using System.IO.Compression;
using MassTransit;
using MessagePack;
using Lordetro.Em2s.Gateway.Client.RabbitMq;
using Lordetro.Em2s.Gateway.DataRead;
using Lordetro.Em2s.Gateway.Host.RabbitMq;
using Lordetro.Em2s.Gateway.Serializer.GzipMessagePack;

namespace Lordetro.Em2s.Gateway.StandIn;

public static class GatewayStandIn
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        var settings = builder.Configuration.GetSection("Gateway");
        var instanceKey = settings["InstanceKey"]!;
        var address = settings["Address"]!;
        var rabbitMq = builder.Configuration.GetSection("RabbitMq").Get<RabbitMqHostOptions>()!;
        var data = GatewayData.Load(Path.Combine(AppContext.BaseDirectory, settings["DataFile"]!));

        ProtoBufSerializationExtensions.RegisterRuntimeTypeModel();

        builder.Services.Configure<MassTransitHostOptions>(o => o.WaitUntilStarted = true);
        builder.Services.AddMassTransit(mt => mt.UsingRabbitMq((context, cfg) =>
        {
            cfg.Host(rabbitMq.Host, rabbitMq.Port, rabbitMq.VirtualHost, h =>
            {
                h.Username(rabbitMq.UserName);
                h.Password(rabbitMq.Password);
            });

            cfg.ConfigureMessageTopology();
            cfg.Publish<AsynchronousDataReadResponseProtoBufEnvelope>(x => x.ExchangeType = "direct");
            cfg.Publish<AsynchronousConnectorConfigurationResponseEnvelope>(x => x.ExchangeType = "direct");

            cfg.ReceiveEndpoint($"gateway.{instanceKey}.requests", e =>
            {
                e.ConfigureConsumeTopology = false;

                Bind<HistoryDataReadRequestDto>(e, instanceKey);
                Bind<SubscriberDetailsDto>(e, instanceKey);
                Bind<ConnectorConfigurationRequestDto>(e, instanceKey);
                Bind<ConnectorConfigurationInfoRequestDto>(e, instanceKey);
                Bind<RegisteredConnectorsRequestDto>(e, instanceKey);
                Bind<AsynchronousHistoryDataReadRequestDto>(e, address);
                Bind<AsynchronousConnectorConfigurationRequestDto>(e, address);

                e.Handler<HistoryDataReadRequestDto>(ctx =>
                {
                    var response = data.Read(ctx.Message.ConnectorName, ctx.Message.MeasureRequests);

                    return IsCompressionAccepted(ctx) ? Respond(ctx, response) : Respond(ctx, new DataReadResponseProtoBufEnvelope(ProtoSerialize(response)));
                });
                e.Handler<SubscriberDetailsDto>(ctx => Respond(ctx, data.Subscribe(ctx.Message)));
                e.Handler<ConnectorConfigurationRequestDto>(ctx => Respond(ctx, data.Configuration(ctx.Message.ConnectorId)));
                e.Handler<ConnectorConfigurationInfoRequestDto>(ctx => Respond(ctx, data.ConfigurationInfo(ctx.Message.ConnectorId)));
                e.Handler<RegisteredConnectorsRequestDto>(ctx => Respond(ctx, data.RegisteredConnectors()));

                e.Handler<AsynchronousHistoryDataReadRequestDto>(ctx => ctx.Publish(
                    new AsynchronousDataReadResponseProtoBufEnvelope(Compress(data.Read(ctx.Message.ConnectorName, ctx.Message.MeasureRequests)), ctx.Message.Attributes),
                    s => Reply(s, ctx, ctx.Message.Attributes)));
                e.Handler<AsynchronousConnectorConfigurationRequestDto>(ctx =>
                {
                    var response = data.Configuration(ctx.Message.ConnectorId);

                    return ctx.Publish(
                        new AsynchronousConnectorConfigurationResponseEnvelope(Compress(new AsynchronousConnectorConfigurationResponseDto(response.Status, response.Configuration)), ctx.Message.Attributes),
                        s => Reply(s, ctx, ctx.Message.Attributes));
                });
            });
        }));

        var app = builder.Build();

        app.MapPost("api/dataread/read", (HistoryDataReadRequestDto request) => data.Read(request.ConnectorName, request.MeasureRequests));
        app.MapPost("api/dataread/subscribe", (SubscriberDetailsDto subscriberDetails) => data.Subscribe(subscriberDetails));
        app.MapPost("api/dataread/configuration", (ConnectorConfigurationRequestDto request) => data.Configuration(request.ConnectorId));
        app.MapGet("api/dataread/connectors", () => data.RegisteredConnectors());

        return app;
    }

    private static void Bind<T>(IRabbitMqReceiveEndpointConfigurator endpoint, string routingKey) where T : class
    {
        endpoint.Bind<T>(x =>
        {
            x.RoutingKey = routingKey;
            x.ExchangeType = "direct";
        });
    }

    private static bool IsCompressionAccepted(ConsumeContext context)
    {
        return context.Headers.Get<string>("Accept-Gateway-Compression") == "Gzip+MessagePack";
    }

    /// <summary>
    /// Answers in Gzip+MessagePack when the request accepts it, else in the bus's JSON.
    /// </summary>
    private static Task Respond<T>(ConsumeContext context, T response) where T : class
    {
        return context.RespondAsync(response, s =>
        {
            if (IsCompressionAccepted(context))
            {
                s.Serializer = s.Serialization.GetMessageSerializer(GzipMessagePackMessageSerializer.GzipMessagePackContentType);
            }
        });
    }

    /// <summary>
    /// Routes an asynchronous response to the requester's address, with the request's id.
    /// </summary>
    private static void Reply(SendContext context, ConsumeContext request, Dictionary<string, string> attributes)
    {
        context.RequestId = request.RequestId;
        context.SetRoutingKey(attributes[AsynchronousHistoryDataReadRequestExtensions.SourceAddressKey.Key]);
    }

    private static byte[] ProtoSerialize<T>(T value)
    {
        using var output = new MemoryStream();
        ProtoBuf.Serializer.Serialize(output, value);

        return output.ToArray();
    }

    private static byte[] Compress<T>(T value)
    {
        using var output = new MemoryStream();
        using (var gzip = new GZipStream(output, CompressionLevel.Fastest))
        {
            MessagePackSerializer.Serialize(gzip, value, CompressionExtensions.Options);
        }

        return output.ToArray();
    }
}
