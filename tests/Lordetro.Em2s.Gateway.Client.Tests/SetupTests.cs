/*
 * Checks setup failures. A missing configuration section is refused when the services are
 * registered. A missing GatewayClient identifier lets registration pass, but the host fails when
 * it starts.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Lordetro.Em2s.Gateway.Client.RabbitMq;

namespace Lordetro.Em2s.Gateway.Client.Tests;

public class SetupTests
{
    [Fact]
    public void AKeyWithNoSectionIsRefused()
    {
        var configuration = new ConfigurationBuilder().Build();

        // The empty configuration has no "RabbitMq" section at all, and the error message must
        // quote the key.
        var error = Assert.Throws<InvalidOperationException>(() => new ServiceCollection().AddGatewayRabbitMqClient(configuration, "RabbitMq"));
        Assert.Contains("'RabbitMq'", error.Message);
    }

    [Fact]
    public async Task AMissingIdentifierStopsTheConsumers()
    {
        using var host = GatewayFixture.BuildClient(new() { ["RabbitMq:Host"] = "localhost" });

        // ThrowsAnyAsync accepts any exception type. ToString includes inner exceptions, so the
        // message is found even when it is wrapped.
        var error = await Assert.ThrowsAnyAsync<Exception>(() => host.StartAsync());
        Assert.Contains("No identifier found in GatewayClient configuration", error.ToString());
    }
}
