// Reads measures of one connector from the gateway, over RabbitMQ and then over HTTP.
// Usage: dotnet run --project examples/ReadMeasures -- <connector> <measure> [<measure> ...]
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Lordetro.Em2s.Gateway.Client.RabbitMq;
using Lordetro.Em2s.Gateway.Client.WebApi;
using Lordetro.Em2s.Gateway.DataRead;

// Setting ContentRootPath to the binary's folder makes the host load appsettings files from the
// build output instead of the working directory.
var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { ContentRootPath = AppContext.BaseDirectory });
builder.Services.AddGatewayRabbitMqClient(builder.Configuration, "RabbitMq");
builder.Services.AddGatewayWebApiClient();

using var host = builder.Build();
await host.StartAsync();

using var scope = host.Services.CreateScope();
// The first argument is the connector and every other argument is a measure. The MinValue to
// MaxValue range asks for each measure's whole history. For example, "c1 m1 m2" gives two measure
// requests.
var request = new HistoryDataReadRequestDto(args[0], args[1..].Select(m => new MeasureRequestDto(m, DateTime.MinValue, DateTime.MaxValue)).ToList());
Print("RabbitMQ", await scope.ServiceProvider.GetRequiredService<RabbitMqDataReadClient>().ReadDataAsync(request, builder.Configuration["Gateway:InstanceKey"]));

// The Url setting must be present: the ! only silences the compiler, and a null string makes the
// Uri constructor throw.
using var httpClient = new HttpClient { BaseAddress = new Uri(builder.Configuration["Gateway:Url"]!) };
// The same request object goes over both transports, so the two printouts can be compared line for
// line.
Print("HTTP", await scope.ServiceProvider.GetRequiredService<WebApiDataReadClient>().ReadDataAsync(request, httpClient));

await host.StopAsync();

static void Print(string transport, DataReadResponseDto response)
{
    // A failure is reported, and any data the response still holds is then printed.
    if (!response.Status!.Success)
    {
        Console.WriteLine($"{transport}: read failed: {response.Status.Message}");
    }

    foreach (var measure in response.Data!)
    {
        foreach (var value in measure.Values)
        {
            // The "O" format prints the timestamp in round-trip ISO 8601 form, keeping its full
            // precision and kind.
            Console.WriteLine($"{transport}: {measure.MeasureName} {value.Timestamp:O} {value.Value}");
        }
    }
}
