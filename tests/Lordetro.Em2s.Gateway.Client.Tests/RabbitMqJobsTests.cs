/*
 * Runs each RabbitMQ client operation against the gateway process through the shared fixture's
 * client host. Request/response calls go through RabbitMqDataReadClient, addressed by
 * GatewayFixture.InstanceKey. Published requests are answered later and are read back by dequeuing
 * from the response services, then matched on RequestId. The tests expect Boiler to have
 * Temperature and Pressure and Pump to have only Flow.
 */
using Microsoft.Extensions.DependencyInjection;
using Lordetro.Em2s.Gateway.Client.RabbitMq;
using Lordetro.Em2s.Gateway.DataRead;

namespace Lordetro.Em2s.Gateway.Client.Tests;

[Collection("Gateway")]
public class RabbitMqJobsTests(GatewayFixture fixture)
{
    /// <summary>
    /// A UTC time. The read below spans Hour1 to Hour1 + 1h and expects values at exactly both
    /// ends, so both bounds are inclusive.
    /// </summary>
    private static readonly DateTime Hour1 = new(2026, 1, 1, 1, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Each call resolves its service from a new scope of the client host.
    /// </summary>
    private T Get<T>() where T : notnull => fixture.Client.Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Runs twice, with compression allowed and with it disabled. The same values are expected
    /// either way, so both response formats must decode alike.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task ReadDataAsyncReturnsTheValuesWithinTheRange(bool disableCompression)
    {
        var request = new HistoryDataReadRequestDto("Boiler", [new MeasureRequestDto("Temperature", Hour1, Hour1.AddHours(1))]);

        var response = await Get<RabbitMqDataReadClient>().ReadDataAsync(request, new ClientOptions { TargetInstanceKey = GatewayFixture.InstanceKey, DisableCompression = disableCompression });

        Assert.True(response.Status!.Success);
        var measure = Assert.Single(response.Data!);
        // Compares the sequences in order, pairing each timestamp with its value.
        Assert.Equal([(Hour1, 63.25), (Hour1.AddHours(1), 64.0)], measure.Values.Select(v => (v.Timestamp, v.Value)));
    }

    [Fact]
    public async Task ReadDataAsyncOfAnUnknownConnectorAnswersAFailedStatus()
    {
        // Furnace is a connector the tests expect the gateway not to know; the call must still
        // answer, with a failed status naming it.
        var request = new HistoryDataReadRequestDto("Furnace", [new MeasureRequestDto("Temperature", Hour1, Hour1)]);

        var response = await Get<RabbitMqDataReadClient>().ReadDataAsync(request, GatewayFixture.InstanceKey);

        Assert.False(response.Status!.Success);
        Assert.Contains("Furnace", response.Status.Message);
    }

    [Fact]
    public async Task SubscribeAsyncAcceptsKnownMeasures()
    {
        var response = await Get<RabbitMqDataReadClient>().SubscribeAsync(new SubscriberDetailsDto("subscriber-1", "Boiler", ["Pressure"]), GatewayFixture.InstanceKey);

        Assert.True(response.Status!.Success);
    }

    [Fact]
    public async Task GetConfigurationAsyncReturnsTheConnectorsMeasures()
    {
        var response = await Get<RabbitMqDataReadClient>().GetConfigurationAsync(new ConnectorConfigurationRequestDto("Boiler"), GatewayFixture.InstanceKey);

        // The sequence comparison is ordered, so the measures must come back as Temperature, then
        // Pressure.
        Assert.Equal(["Temperature", "Pressure"], response.Configuration!.MeasureNames);
    }

    [Fact]
    public async Task GetConfigurationInfoAsyncCountsTheConnectorsMeasures()
    {
        var response = await Get<RabbitMqDataReadClient>().GetConfigurationInfoAsync(new ConnectorConfigurationInfoRequestDto("Pump"), GatewayFixture.InstanceKey);

        Assert.Equal(1, response.MeasureCount);
    }

    [Fact]
    public async Task GetRegisteredConnectorsAsyncReturnsTheConnectors()
    {
        var response = await Get<RabbitMqDataReadClient>().GetRegisteredConnectorsAsync(GatewayFixture.InstanceKey);

        Assert.Equal(["Boiler", "Pump"], response.ConnectorNames);
    }

    [Fact]
    public async Task PublishedDataReadIsAnsweredThroughTheResponseQueue()
    {
        // MinValue to MaxValue takes every Pressure value. The fixture's Identifier is the source
        // address, so the answer is routed to this client's queue.
        var request = new PublishDataReadRequest("Boiler", [new MeasureRequestDto("Pressure", DateTime.MinValue, DateTime.MaxValue)], fixture.Identifier, GatewayFixture.InstanceKey);

        var published = await Get<IDataReadPublisherService>().PublishDataReadRequestAsync(request, CancellationToken.None);
        // The token cancels the wait after 30 seconds.
        var response = await Get<IDataReadResponseService>().DequeueAsync(new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token);

        // An equal RequestId ties the dequeued answer to this request rather than to another one
        // on the queue.
        Assert.Equal(published.RequestId, response.RequestId);
        Assert.Equal([1.8, 2.1], Assert.Single(response.Data).Values.Select(v => v.Value));
        // The source address attribute travels to the gateway and comes back unchanged.
        Assert.Equal(fixture.Identifier, response.Attributes.ToDictionary()[AsynchronousHistoryDataReadRequestExtensions.SourceAddressKey.Key]);
    }

    [Fact]
    public async Task PublishedConfigurationRequestIsAnsweredThroughTheResponseQueue()
    {
        var request = new PublishConfigurationRequest(new ConnectorConfigurationRequestDto("Pump"), fixture.Identifier, GatewayFixture.InstanceKey);

        var published = await Get<IConfigurationPublisherService>().PublishConfigurationRequestAsync(request, CancellationToken.None);
        var response = await Get<IConfigurationResponseService>().DequeueAsync(new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token);

        Assert.Equal(published.RequestId, response.RequestId);
        Assert.Equal(["Flow"], response.Configuration.MeasureNames);
    }
}
