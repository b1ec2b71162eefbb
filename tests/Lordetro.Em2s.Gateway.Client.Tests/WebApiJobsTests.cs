/*
 * Runs WebApiDataReadClient over HTTP against the gateway at GatewayFixture.Url. The class joins
 * the "Gateway" collection but takes no fixture, only so that the gateway process is started
 * before it runs. xUnit makes a new instance per test, so each test gets its own client and
 * HttpClient.
 */
using Microsoft.Extensions.DependencyInjection;
using Lordetro.Em2s.Gateway.Client.WebApi;
using Lordetro.Em2s.Gateway.DataRead;

namespace Lordetro.Em2s.Gateway.Client.Tests;

[Collection("Gateway")]
public class WebApiJobsTests
{
    /// <summary>
    /// The client is resolved from a private service collection, and the HttpClient is passed in on
    /// each call.
    /// </summary>
    private readonly WebApiDataReadClient client = new ServiceCollection().AddGatewayWebApiClient().BuildServiceProvider().GetRequiredService<WebApiDataReadClient>();

    private readonly HttpClient httpClient = new() { BaseAddress = new Uri(GatewayFixture.Url) };

    [Fact]
    public async Task ReadDataAsyncReturnsTheValuesWithinTheRange()
    {
        // The range runs from 02:00 to MaxValue. The 02:00 and 03:00 values are expected, so the
        // lower bound is inclusive and every later value comes back.
        var from = new DateTime(2026, 1, 1, 2, 0, 0, DateTimeKind.Utc);
        var request = new HistoryDataReadRequestDto("Boiler", [new MeasureRequestDto("Temperature", from, DateTime.MaxValue)]);

        var response = await this.client.ReadDataAsync(request, this.httpClient);

        Assert.Equal([(from, 64.0), (from.AddHours(1), 62.75)], Assert.Single(response.Data!).Values.Select(v => (v.Timestamp, v.Value)));
    }

    [Fact]
    public async Task SubscribeAsyncRefusesAnUnknownMeasure()
    {
        // Flow is known on Pump and Speed is not, so the failure message must name Speed.
        var response = await this.client.SubscribeAsync(new SubscriberDetailsDto("subscriber-1", "Pump", ["Flow", "Speed"]), this.httpClient);

        Assert.False(response.Status!.Success);
        Assert.Contains("Speed", response.Status.Message);
    }

    [Fact]
    public async Task GetConfigurationAsyncReturnsTheConnectorsMeasures()
    {
        var response = await this.client.GetConfigurationAsync(new ConnectorConfigurationRequestDto("Pump"), this.httpClient);

        Assert.Equal(["Flow"], response.Configuration!.MeasureNames);
    }

    [Fact]
    public async Task GetRegisteredConnectorsAsyncReturnsTheConnectors()
    {
        var response = await this.client.GetRegisteredConnectorsAsync(this.httpClient);

        Assert.Equal(["Boiler", "Pump"], response.ConnectorNames);
    }

    [Fact]
    public async Task ANonSuccessStatusEndsInAnHttpRequestException()
    {
        // The extra "missing/" segment puts every request under paths the gateway has no endpoint
        // for, so the status is not a success.
        using var httpClient = new HttpClient { BaseAddress = new Uri(GatewayFixture.Url + "missing/") };

        await Assert.ThrowsAsync<HttpRequestException>(() => this.client.GetRegisteredConnectorsAsync(httpClient));
    }
}
