// Reads measures of one connector from the gateway over RabbitMQ.
// Usage: dotnet run --project examples/ReadMeasures -- <connector> <measure> [<measure> ...]
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Lordetro.Em2s.Gateway.Client.RabbitMq;
using Lordetro.Em2s.Gateway.DataRead;

var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { ContentRootPath = AppContext.BaseDirectory });
builder.Services.AddGatewayRabbitMqClient(builder.Configuration, "RabbitMq");

using var host = builder.Build();
await host.StartAsync();

using var scope = host.Services.CreateScope();
var request = new HistoryDataReadRequestDto(args[0], args[1..].Select(m => new MeasureRequestDto(m, DateTime.MinValue, DateTime.MaxValue)).ToList());
var response = await scope.ServiceProvider.GetRequiredService<RabbitMqDataReadClient>().ReadDataAsync(request, builder.Configuration["Gateway:InstanceKey"]);

if (!response.Status!.Success)
{
    Console.WriteLine($"Read failed: {response.Status.Message}");
}

foreach (var measure in response.Data!)
{
    foreach (var value in measure.Values)
    {
        Console.WriteLine($"{measure.MeasureName} {value.Timestamp:O} {value.Value}");
    }
}

await host.StopAsync();
