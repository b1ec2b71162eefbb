/*
 * Starts Gateway.dll as a separate dotnet process and waits for its "Application started" output.
 * Only then does it build and start a client host whose settings point at RabbitMQ on localhost
 * and carry a fresh identifier. xUnit builds one instance for the "Gateway" collection and shares
 * it among the test classes in that collection. RabbitMqJobsTests reach the gateway through
 * Client's services, and WebApiJobsTests reach it over HTTP at Url.
 */
using System.Diagnostics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Lordetro.Em2s.Gateway.Client.RabbitMq;

namespace Lordetro.Em2s.Gateway.Client.Tests;

/// <summary>
/// Classes marked [Collection("Gateway")] share one GatewayFixture. It is initialized before the
/// first of them runs and disposed after the last, and xUnit does not run those classes in parallel
/// with each other.
/// </summary>
[CollectionDefinition("Gateway")]
public class GatewayCollection : ICollectionFixture<GatewayFixture>;

/// <summary>
/// The gateway stand-in, started as its own process, and a client host set up as a caller does, against the RabbitMQ broker on localhost.
/// </summary>
public sealed class GatewayFixture : IAsyncLifetime
{
    public const string InstanceKey = "gateway-1";

    /// <summary>
    /// The trailing slash matters: WebApiJobsTests appends "missing/" to it, and relative request
    /// paths resolve under it.
    /// </summary>
    public const string Url = "http://127.0.0.1:5080/";

    private Process gateway = null!;

    /// <summary>
    /// A new Guid in "N" form is made per fixture. RabbitMqJobsTests send it as the source address
    /// and expect it back in the response attributes.
    /// </summary>
    public string Identifier { get; } = $"client-tests-{Guid.NewGuid():N}";

    public IHost Client { get; private set; } = null!;

    /// <summary>
    /// Static so SetupTests can build a host with incomplete settings without the gateway process.
    /// Keys use ':' for sections, and the host is returned unstarted.
    /// </summary>
    public static IHost BuildClient(Dictionary<string, string?> settings)
    {
        var builder = Microsoft.Extensions.Hosting.Host.CreateApplicationBuilder();
        builder.Configuration.AddInMemoryCollection(settings);
        builder.Services.AddGatewayRabbitMqClient(builder.Configuration, "RabbitMq");

        return builder.Build();
    }

    public async Task InitializeAsync()
    {
        // Standard output is redirected so the loop below can watch for the startup line.
        this.gateway = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "Gateway.dll")]) { RedirectStandardOutput = true })!;
        // If 60 seconds pass, ReadLineAsync throws and InitializeAsync fails. If the process exits
        // first, ReadLineAsync gives null, the pattern fails and the loop ends without an error.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        while (await this.gateway.StandardOutput.ReadLineAsync(timeout.Token) is { } line && !line.Contains("Application started"))
        {
            // Waits until the stand-in's bus and web server have started.
        }

        // Keeps draining the pipe, unawaited, so that a full output buffer cannot block the
        // child's writes.
        _ = this.gateway.StandardOutput.ReadToEndAsync();

        this.Client = BuildClient(new() { ["RabbitMq:Host"] = "localhost", ["GatewayClient:Identifier"] = this.Identifier });
        await this.Client.StartAsync();
    }

    public async Task DisposeAsync()
    {
        // The client stops while the gateway is still running, then the gateway is killed and
        // awaited until it has exited.
        await this.Client.StopAsync();
        this.gateway.Kill();
        await this.gateway.WaitForExitAsync();
    }
}
