using ProtoBuf.Meta;

namespace Lordetro.Em2s.Gateway.DataRead;

public static class ProtoBufSerializationExtensions
{
    private static readonly Lazy<RuntimeTypeModel> Model = new(() =>
    {
        var model = RuntimeTypeModel.Default;

        // The contracts are records without protobuf attributes: their members are listed here, in field order.
        model.Add(typeof(DataReadResponseDto), false).Add(nameof(DataReadResponseDto.Status), nameof(DataReadResponseDto.Data)).UseConstructor = false;
        model.Add(typeof(StatusDto), false).Add(nameof(StatusDto.Success), nameof(StatusDto.Message)).UseConstructor = false;
        model.Add(typeof(MeasureDataDto), false).Add(nameof(MeasureDataDto.MeasureName), nameof(MeasureDataDto.Values)).UseConstructor = false;
        model.Add(typeof(MeasureValueDto), false).Add(nameof(MeasureValueDto.Timestamp), nameof(MeasureValueDto.Value)).UseConstructor = false;

        return model;
    });

    /// <summary>
    /// Registers the <see cref="DataReadResponseDto"/> graph with protobuf-net's default model; it may be called more than once.
    /// </summary>
    public static void RegisterRuntimeTypeModel()
    {
        _ = Model.Value;
    }

    public static T ProtoDeserialize<T>(this byte[] data)
    {
        return ProtoBuf.Serializer.Deserialize<T>(new ReadOnlyMemory<byte>(data));
    }
}
