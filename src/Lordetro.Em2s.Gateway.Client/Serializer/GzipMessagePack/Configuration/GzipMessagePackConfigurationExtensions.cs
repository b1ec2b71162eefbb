using MassTransit;

namespace Lordetro.Em2s.Gateway.Serializer.GzipMessagePack.Configuration;

public static class GzipMessagePackConfigurationExtensions
{
    /// <summary>
    /// Reads and writes the Gzip+MessagePack format; <paramref name="isDefault"/> makes it the bus's default serializer.
    /// </summary>
    public static void UseGzipMessagePackSerializer(this IBusFactoryConfigurator configurator, bool isDefault = false)
    {
        var factory = new GzipMessagePackMessageSerializer();

        configurator.AddSerializer(factory, isDefault);
        configurator.AddDeserializer(factory, isDefault);
    }
}
