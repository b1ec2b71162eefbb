/*
 * Records for asking for a connector's configuration, meaning its measure names, or for just its
 * measure count, each answered with an optional status.
 */
namespace Lordetro.Em2s.Gateway.DataRead;

public record ConnectorConfigurationRequestDto(string ConnectorId);

public record ConnectorConfigurationDto(string ConnectorId, List<string> MeasureNames);

public record ConnectorConfigurationResponseDto(StatusDto? Status, ConnectorConfigurationDto? Configuration);

public record ConnectorConfigurationInfoRequestDto(string ConnectorId);

public record ConnectorConfigurationInfoResponseDto(StatusDto? Status, int MeasureCount);
