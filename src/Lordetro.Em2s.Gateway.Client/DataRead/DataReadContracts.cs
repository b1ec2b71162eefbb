/*
 * Records for synchronous data reads and for subscriptions. A read names a connector and a time
 * range per measure, and it is answered with timestamped values per measure plus an optional
 * status.
 */
namespace Lordetro.Em2s.Gateway.DataRead;

public record StatusDto(bool Success, string? Message);

public record MeasureRequestDto(string MeasureName, DateTime From, DateTime To);

public record MeasureValueDto(DateTime Timestamp, double Value);

public record MeasureDataDto(string MeasureName, List<MeasureValueDto> Values);

public record HistoryDataReadRequestDto(string ConnectorName, List<MeasureRequestDto> MeasureRequests);

/// <summary>
/// Status and Data are both nullable, so a response may carry either one, both or neither.
/// </summary>
public record DataReadResponseDto(StatusDto? Status, List<MeasureDataDto>? Data);

/// <summary>
/// A <see cref="DataReadResponseDto"/> serialized with protobuf-net.
/// </summary>
public record DataReadResponseProtoBufEnvelope(byte[]? Data);

public record SubscriberDetailsDto(string SubscriberId, string ConnectorName, List<string> MeasureNames);

public record SubscriptionResponseDto(StatusDto? Status);

/// <summary>
/// A parameterless request: its type alone selects the operation.
/// </summary>
public record RegisteredConnectorsRequestDto;

public record RegisteredConnectorsResponse(List<string> ConnectorNames);
