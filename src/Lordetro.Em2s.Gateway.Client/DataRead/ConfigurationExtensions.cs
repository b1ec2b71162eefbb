/*
 * Binds the "GatewayClient" configuration section to GatewayClientOptions so they can be injected
 * through the options pattern, with unset keys left at their defaults.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lordetro.Em2s.Gateway.Client.Models.Options;

namespace Lordetro.Em2s.Gateway.DataRead
{
    internal static class ConfigurationExtensions
    {
        public static void AddGatewayOptions(this IServiceCollection services, IConfiguration configuration)
        {
            services.Configure<GatewayClientOptions>(configuration.GetSection("GatewayClient"));
        }
    }
}
