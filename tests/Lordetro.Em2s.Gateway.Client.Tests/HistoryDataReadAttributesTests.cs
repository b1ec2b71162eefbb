/*
 * Checks HistoryDataReadAttributes without a broker. Typed values given to Set come back from
 * ToDictionary as strings under each key's Key. An instance built with allowWrite false throws on
 * Set and keeps its value.
 */
using Lordetro.Em2s.Gateway.DataRead;

namespace Lordetro.Em2s.Gateway.Client.Tests;

public class HistoryDataReadAttributesTests
{
    [Fact]
    public void SetValuesComeBackAsTheStringsThatTheTopologyParses()
    {
        var id = Guid.NewGuid();
        var attributes = new HistoryDataReadAttributes();

        // A Guid goes in, and the string that comes out must parse back to an equal Guid.
        attributes.Set(AsynchronousHistoryDataReadRequestExtensions.CorrelationIdKey, id);
        attributes.Set(AsynchronousHistoryDataReadRequestExtensions.DestinationAddressKey, "gateway-1");

        var values = attributes.ToDictionary();
        Assert.True(Guid.TryParse(values[AsynchronousHistoryDataReadRequestExtensions.CorrelationIdKey.Key], out var parsed));
        Assert.Equal(id, parsed);
        Assert.Equal("gateway-1", values[AsynchronousHistoryDataReadRequestExtensions.DestinationAddressKey.Key]);
    }

    [Fact]
    public void ReadOnlyAttributesRefuseSet()
    {
        // The entry is keyed by the literal "SourceAddress", and the refused Set below goes
        // through SourceAddressKey; the last assertion shows the stored value is unchanged.
        var attributes = new HistoryDataReadAttributes(new Dictionary<string, string> { ["SourceAddress"] = "client-1" }, allowWrite: false);

        Assert.Throws<InvalidOperationException>(() => attributes.Set(AsynchronousHistoryDataReadRequestExtensions.SourceAddressKey, "other"));
        Assert.Equal("client-1", attributes.ToDictionary()["SourceAddress"]);
    }
}
