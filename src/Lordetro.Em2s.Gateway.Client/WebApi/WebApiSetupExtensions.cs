using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Gateway.Client.WebApi;

/// <summary>
/// Extensions for configuring Gateway WebApi client.
/// </summary>
public static class WebApiSetupExtensions
{
    /// <summary>
    /// Adds Gateway WebApi client to the service collection.
    /// </summary>
    public static IServiceCollection AddGatewayWebApiClient(this IServiceCollection services)
    {
        // Nothing here registers an HttpClient, so callers must pass one into every method.
        services.AddTransient<WebApiDataReadClient>();
        return services;
    }
}
