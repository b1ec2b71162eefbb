// Stand-in for the EM2S gateway server (the maker's server, which can't be had here): the connectors, their measures and
// values, read from the data file, and the answers computed from them, the same over RabbitMQ and HTTP.
using System.Text.Json;
using Lordetro.Em2s.Gateway.DataRead;

namespace Lordetro.Em2s.Gateway.StandIn;

public record MeasureData(string Name, List<MeasureValueDto> Values);

public record ConnectorData(string Name, List<MeasureData> Measures);

public class GatewayData(List<ConnectorData> connectors)
{
    private static readonly StatusDto Succeeded = new(true, null);

    public static GatewayData Load(string path) => new(JsonSerializer.Deserialize<List<ConnectorData>>(File.ReadAllText(path))!);

    public DataReadResponseDto Read(string connectorName, List<MeasureRequestDto> measureRequests)
    {
        var failed = Check(connectorName, measureRequests.Select(r => r.MeasureName), out var connector);
        if (failed is not null)
        {
            return new DataReadResponseDto(failed, []);
        }

        return new DataReadResponseDto(Succeeded, measureRequests.Select(r => new MeasureDataDto(r.MeasureName,
            connector!.Measures.First(m => m.Name == r.MeasureName).Values.Where(v => v.Timestamp >= r.From && v.Timestamp <= r.To).ToList())).ToList());
    }

    public ConnectorConfigurationResponseDto Configuration(string connectorId)
    {
        var failed = Check(connectorId, [], out var connector);

        return new ConnectorConfigurationResponseDto(failed ?? Succeeded,
            connector is null ? null : new ConnectorConfigurationDto(connector.Name, connector.Measures.Select(m => m.Name).ToList()));
    }

    public ConnectorConfigurationInfoResponseDto ConfigurationInfo(string connectorId)
    {
        var failed = Check(connectorId, [], out var connector);

        return new ConnectorConfigurationInfoResponseDto(failed ?? Succeeded, connector?.Measures.Count ?? 0);
    }

    public SubscriptionResponseDto Subscribe(SubscriberDetailsDto subscriberDetails)
    {
        return new SubscriptionResponseDto(Check(subscriberDetails.ConnectorName, subscriberDetails.MeasureNames, out _) ?? Succeeded);
    }

    public RegisteredConnectorsResponse RegisteredConnectors() => new(connectors.Select(c => c.Name).ToList());

    private StatusDto? Check(string connectorName, IEnumerable<string> measureNames, out ConnectorData? connector)
    {
        connector = connectors.Find(c => c.Name == connectorName);
        if (connector is null)
        {
            return new StatusDto(false, $"Unknown connector '{connectorName}'");
        }

        var known = connector.Measures.Select(m => m.Name).ToHashSet();
        var unknown = measureNames.Where(m => !known.Contains(m)).ToList();

        return unknown.Count == 0 ? null : new StatusDto(false, $"Unknown measures on connector '{connectorName}': {string.Join(", ", unknown)}");
    }
}
