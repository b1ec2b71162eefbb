/*
 * Broker connection settings whose defaults point at a local broker: localhost, the standard AMQP
 * port 5672, the root virtual host and guest credentials, without SSL.
 */
namespace Lordetro.Em2s.Gateway.Host.RabbitMq;

/// <summary>
/// Connection options of the RabbitMq broker.
/// </summary>
public class RabbitMqHostOptions
{
    public string Host { get; set; } = "localhost";

    public ushort Port { get; set; } = 5672;

    public string VirtualHost { get; set; } = "/";

    public string UserName { get; set; } = "guest";

    public string Password { get; set; } = "guest";

    public bool UseSsl { get; set; }
}
