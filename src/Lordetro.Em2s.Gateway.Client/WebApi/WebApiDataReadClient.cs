/*
 * Calls the gateway's HTTP endpoints for history data reads, subscriptions, connector
 * configuration and the registered connector list. Each method sends one request on the HttpClient
 * the caller supplies, turns a non-success status into an exception, and reads the JSON body into
 * the matching response type. The class holds no state and does not own the client, so its base
 * address, headers and lifetime are set by the caller.
 */
using System.Net.Http.Json;
using System.Net.Http.Headers;
using System.Text.Json;

namespace Lordetro.Em2s.Gateway.Client.WebApi;

using DataRead;

/// <summary>
/// WebApi Data Read Client implementation that uses HTTP for data reads, subscriptions, connector configuration and registered connectors.
/// </summary>
public class WebApiDataReadClient
{
    /// <summary>
    /// Reads historical data using WebApi.
    /// </summary>
    public async Task<DataReadResponseDto> ReadDataAsync(
        HistoryDataReadRequestDto request,
        HttpClient httpClient,
        CancellationToken cancellationToken = default)
    {
        // The relative path is resolved against the client's BaseAddress, so that address must be
        // set; the request goes as a JSON body.
        var response = await httpClient.PostAsJsonAsync("api/dataread/read", request, cancellationToken);
        // A non-2xx status throws HttpRequestException here, before the body is read.
        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync<DataReadResponseDto>(cancellationToken);
        // A JSON body of null deserializes to null and is turned into an exception, so callers
        // never receive a null result.
        return result ?? throw new InvalidOperationException("Response is null");
    }

    /// <summary>
    /// Subscribes to historical data updates using WebApi.
    /// </summary>
    public async Task<SubscriptionResponseDto> SubscribeAsync(
        SubscriberDetailsDto subscriberDetails,
        HttpClient httpClient,
        CancellationToken cancellationToken = default)
    {
        var response = await httpClient.PostAsJsonAsync("api/dataread/subscribe", subscriberDetails, cancellationToken);
        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync<SubscriptionResponseDto>(cancellationToken);
        return result ?? throw new InvalidOperationException("Response is null");
    }

    /// <summary>
    /// Gets connector configuration using WebApi.
    /// </summary>
    public async Task<ConnectorConfigurationResponseDto> GetConfigurationAsync(
        ConnectorConfigurationRequestDto request,
        HttpClient httpClient,
        CancellationToken cancellationToken = default)
    {
        var response = await httpClient.PostAsJsonAsync("api/dataread/configuration", request, cancellationToken);
        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync<ConnectorConfigurationResponseDto>(cancellationToken);
        return result ?? throw new InvalidOperationException("Response is null");
    }

    /// <summary>
    /// Gets registered connectors using WebApi.
    /// </summary>
    public async Task<RegisteredConnectorsResponse> GetRegisteredConnectorsAsync(
        HttpClient httpClient,
        CancellationToken cancellationToken = default)
    {
        // Unlike the other methods, this one sends a GET with no body.
        var response = await httpClient.GetAsync("api/dataread/connectors", cancellationToken);
        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync<RegisteredConnectorsResponse>(cancellationToken);
        return result ?? throw new InvalidOperationException("Response is null");
    }
}
