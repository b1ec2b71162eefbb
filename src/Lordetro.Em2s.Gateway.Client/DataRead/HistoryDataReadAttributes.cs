/*
 * A string-keyed attribute bag written through typed keys. Set stores the value's ToString under
 * the key's name, and ToDictionary hands out a copy. Instances built with allowWrite false reject
 * every Set. The extension class defines the three keys used for correlation and routing
 * addresses.
 */
namespace Lordetro.Em2s.Gateway.DataRead;

/// <summary>
/// A typed key of the <see cref="HistoryDataReadAttributes"/>.
/// </summary>
public record HistoryDataReadAttributeKey<T>(string Key);

/// <summary>
/// Attributes that route an asynchronous request and its response; the values are kept as strings.
/// </summary>
public class HistoryDataReadAttributes
{
    private readonly Dictionary<string, string> attributes;
    private readonly bool allowWrite;

    public HistoryDataReadAttributes()
        : this(new Dictionary<string, string>(), allowWrite: true)
    {
    }

    public HistoryDataReadAttributes(IDictionary<string, string> attributes, bool allowWrite)
    {
        // The input is copied, so later changes to the caller's dictionary don't reach this
        // instance, and the other way round.
        this.attributes = new Dictionary<string, string>(attributes);
        this.allowWrite = allowWrite;
    }

    public void Set<T>(HistoryDataReadAttributeKey<T> key, T value) where T : notnull
    {
        if (!this.allowWrite)
        {
            throw new InvalidOperationException($"Attribute '{key.Key}' can't be set: these attributes are read-only");
        }

        // An existing key is overwritten. A Guid is stored in its 36-character hyphenated form.
        this.attributes[key.Key] = value.ToString()!;
    }

    /// <summary>
    /// A copy is returned, so editing it can't get around allowWrite.
    /// </summary>
    public Dictionary<string, string> ToDictionary() => new(this.attributes);
}

public static class AsynchronousHistoryDataReadRequestExtensions
{
    public static readonly HistoryDataReadAttributeKey<Guid> CorrelationIdKey = new("CorrelationId");

    public static readonly HistoryDataReadAttributeKey<string> SourceAddressKey = new("SourceAddress");

    public static readonly HistoryDataReadAttributeKey<string> DestinationAddressKey = new("DestinationAddress");
}
