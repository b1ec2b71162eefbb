using System.IO.Compression;
using MessagePack;
using MessagePack.Resolvers;

namespace Lordetro.Em2s.Gateway.DataRead;

public static class CompressionExtensions
{
    /// <summary>
    /// MessagePack options of the compressed messages: contracts are plain records, without MessagePack attributes.
    /// </summary>
    public static readonly MessagePackSerializerOptions Options = ContractlessStandardResolver.Options;

    /// <summary>
    /// Reads a gzip-compressed MessagePack message.
    /// </summary>
    public static async Task<T?> DecompressMessageAsync<T>(this byte[] data)
    {
        using var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress);

        return await MessagePackSerializer.DeserializeAsync<T?>(gzip, Options);
    }
}
