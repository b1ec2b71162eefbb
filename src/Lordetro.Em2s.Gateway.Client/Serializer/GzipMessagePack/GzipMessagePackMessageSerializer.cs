/*
 * One object serves as MassTransit serializer, deserializer and factory. To send, MassTransit's
 * System.Text.Json envelope is converted to MessagePack and gzip-compressed. To receive, the body
 * is decompressed, converted back to JSON and handed to the JSON deserializer. Both factory
 * methods return this same instance, which keeps no per-message state.
 */
using System.IO.Compression;
using System.Net.Mime;
using MassTransit;
using MassTransit.Serialization;
using MessagePack;

namespace Lordetro.Em2s.Gateway.Serializer.GzipMessagePack;

/// <summary>
/// MassTransit serializer of the Gzip+MessagePack format: the message envelope as MessagePack, gzip-compressed.
/// The envelope is MassTransit's JSON envelope, converted to and from MessagePack.
/// </summary>
public class GzipMessagePackMessageSerializer : ISerializerFactory, IMessageSerializer, IMessageDeserializer
{
    /// <summary>
    /// This media type marks bodies of this format and is what the factory is registered under.
    /// </summary>
    public static readonly ContentType GzipMessagePackContentType = new("application/vnd.em2s.gateway+gzip-msgpack");

    private static readonly SystemTextJsonMessageSerializer JsonSerializer = SystemTextJsonMessageSerializer.Instance;

    public ContentType ContentType => GzipMessagePackContentType;

    public IMessageSerializer CreateSerializer() => this;

    public IMessageDeserializer CreateDeserializer() => this;

    public MessageBody GetMessageBody<T>(SendContext<T> context) where T : class
    {
        var messagePack = MessagePackSerializer.ConvertFromJson(JsonSerializer.GetMessageBody(context).GetString());

        using var output = new MemoryStream();
        // The gzip stream is disposed before ToArray runs, so its final block and footer are
        // written to output; otherwise the bytes would be truncated.
        using (var gzip = new GZipStream(output, CompressionLevel.Fastest))
        {
            gzip.Write(messagePack);
        }

        return new BytesMessageBody(output.ToArray());
    }

    public ConsumeContext Deserialize(ReceiveContext receiveContext)
    {
        return new BodyConsumeContext(receiveContext, Deserialize(receiveContext.Body, receiveContext.TransportHeaders, receiveContext.InputAddress));
    }

    public SerializerContext Deserialize(MessageBody body, Headers headers, Uri? destinationAddress = null)
    {
        using var gzip = new GZipStream(body.GetStream(), CompressionMode.Decompress);
        using var messagePack = new MemoryStream();
        // The whole decompressed body is buffered because the JSON conversion works on bytes in
        // memory.
        gzip.CopyTo(messagePack);

        var json = MessagePackSerializer.ConvertToJson(messagePack.ToArray());

        return JsonSerializer.Deserialize(new StringMessageBody(json), headers, destinationAddress);
    }

    public MessageBody GetMessageBody(string text)
    {
        // The text is taken as Base64 of the compressed bytes.
        return new BytesMessageBody(Convert.FromBase64String(text));
    }

    public void Probe(ProbeContext context)
    {
        context.CreateScope("gzip-msgpack").Add("contentType", ContentType.MediaType);
    }
}
