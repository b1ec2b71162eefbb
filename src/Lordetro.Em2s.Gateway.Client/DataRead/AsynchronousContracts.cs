/*
 * Message contracts for asynchronous data reads and configuration exchanges. Publish requests
 * carry source and destination addresses, and requests carry string attribute maps. The envelopes'
 * Data holds gzip-compressed MessagePack, and CalculateSize adds the payload length to the UTF-8
 * byte counts of every attribute key and value. The response messages carry typed
 * HistoryDataReadAttributes instead of a raw dictionary.
 */
using System.Text;

namespace Lordetro.Em2s.Gateway.DataRead;

public record PublishDataReadRequest(string ConnectorName, List<MeasureRequestDto> MeasureRequests, string SourceAddress, string DestinationAddress);

public record PublishDataReadRequestResponse(Guid RequestId);

public record PublishConfigurationRequest(ConnectorConfigurationRequestDto ConfigurationRequest, string SourceAddress, string DestinationAddress);

public record PublishConfigurationRequestResponse(Guid RequestId);

public record AsynchronousHistoryDataReadRequestDto(string ConnectorName, List<MeasureRequestDto> MeasureRequests, Dictionary<string, string> Attributes);

public record AsynchronousConnectorConfigurationRequestDto(string ConnectorId, Dictionary<string, string> Attributes);

public record AsynchronousConnectorConfigurationResponseDto(StatusDto? Status, ConnectorConfigurationDto? Configuration);

/// <summary>
/// An asynchronous data read response: <see cref="Data"/> is a <see cref="DataReadResponseDto"/>, gzip-compressed MessagePack.
/// </summary>
public record AsynchronousDataReadResponseProtoBufEnvelope(byte[]? Data, Dictionary<string, string> Attributes)
{
    /// <summary>
    /// Example: 100 payload bytes and one attribute "CorrelationId" with a 36-character Guid give
    /// 100 + 13 + 36 = 149. A null Data counts as 0.
    /// </summary>
    public int CalculateSize() => (Data?.Length ?? 0) + Attributes.Sum(a => Encoding.UTF8.GetByteCount(a.Key) + Encoding.UTF8.GetByteCount(a.Value));
}

/// <summary>
/// An asynchronous configuration response: <see cref="Data"/> is an <see cref="AsynchronousConnectorConfigurationResponseDto"/>, gzip-compressed MessagePack.
/// </summary>
public record AsynchronousConnectorConfigurationResponseEnvelope(byte[]? Data, Dictionary<string, string> Attributes)
{
    /// <summary>
    /// Same sum as the data-read envelope: only key and value bytes count, with no dictionary
    /// overhead.
    /// </summary>
    public int CalculateSize() => (Data?.Length ?? 0) + Attributes.Sum(a => Encoding.UTF8.GetByteCount(a.Key) + Encoding.UTF8.GetByteCount(a.Value));
}

public record DataReadResponseMessage(Guid? RequestId, StatusDto Status, List<MeasureDataDto> Data, HistoryDataReadAttributes Attributes);

public record ConfigurationResponseMessage(Guid? RequestId, StatusDto Status, ConnectorConfigurationDto Configuration, HistoryDataReadAttributes Attributes);
