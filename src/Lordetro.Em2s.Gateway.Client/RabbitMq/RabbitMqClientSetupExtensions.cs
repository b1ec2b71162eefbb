/*
 * Registers the gateway bus client with dependency injection. One overload registers only the
 * ProtoBuf type model and the client services. The other two get RabbitMqHostOptions from a
 * configuration section or from a callback and pass them to a shared private method. That method
 * also binds the gateway options and registers the options object as a singleton. It then sets up
 * MassTransit with the two response consumers and a RabbitMQ host, so the consumers get receive
 * endpoints.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Authentication;
using MassTransit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Lordetro.Em2s.Gateway.DataRead;
using Lordetro.Em2s.Gateway.Host.RabbitMq;

namespace Lordetro.Em2s.Gateway.Client.RabbitMq
{
    [ExcludeFromCodeCoverage]
    public static class RabbitMqClientSetupExtensions
    {
        public static IServiceCollection AddGatewayRabbitMqClient(
            this IServiceCollection services)
        {
            ProtoBufSerializationExtensions.RegisterRuntimeTypeModel();

            services.AddRabbitMqClientServices();   

            return services;
        }

        public static IServiceCollection AddGatewayRabbitMqClient(
            this IServiceCollection services,
            IConfiguration configuration,
            string key)
        {
            // If the section is missing or binds to nothing, Get returns null, and setup stops
            // with an exception naming the key.
            var rmqOptions = configuration.GetSection(key).Get<RabbitMqHostOptions>();

            if (rmqOptions is null)
                throw new InvalidOperationException($"No Rabbit options found in configuration at key '{key}'");
            
            services.AddRabbitMqClient(configuration, rmqOptions);

            return services;
        }

        public static IServiceCollection AddGatewayRabbitMqClient(
            this IServiceCollection services,
            IConfiguration configuration,
            Action<RabbitMqHostOptions> configureOptions)
        {
            // Starts from a default-constructed options object, so only what the callback sets
            // differs from those defaults.
            var rmqOptions = new RabbitMqHostOptions();
      
            configureOptions.Invoke(rmqOptions);

            services.AddRabbitMqClient(configuration, rmqOptions);

            return services;
        }

        private static IServiceCollection AddRabbitMqClient(
            this IServiceCollection services, 
            IConfiguration configuration, 
            RabbitMqHostOptions rabbitMqOptions)
        {
            ProtoBufSerializationExtensions.RegisterRuntimeTypeModel();

            services.AddGatewayOptions(configuration);

            services.AddRabbitMqClientServices();

            services.AddSingleton(rabbitMqOptions);

            services.AddMassTransit(mt =>
            {
                // Endpoint names derived from consumer names are written in kebab case.
                mt.SetKebabCaseEndpointNameFormatter();

                mt.AddConsumer<AsynchronousDataReadResponseConsumer, AsynchronousDataReadResponseConsumerDefinition>();
                mt.AddConsumer<AsynchronousConfigurationResponseConsumer, AsynchronousConfigurationResponseConsumerDefinition>();

                mt.UsingRabbitMq((context, cfg) =>
                {
                    cfg.Host(rabbitMqOptions.Host, rabbitMqOptions.Port, rabbitMqOptions.VirtualHost, configureRmqHost =>
                    {
                        configureRmqHost.Username(rabbitMqOptions.UserName);
                        configureRmqHost.Password(rabbitMqOptions.Password);
                    
                        // With SSL turned on, the connection is limited to TLS 1.2.
                        if (rabbitMqOptions.UseSsl)
                        {
                            configureRmqHost.UseSsl(s =>
                            {
                                s.Protocol = SslProtocols.Tls12;
                            });
                        }
                    });

                    cfg.ConfigureMessageTopology();
                    // Creates receive endpoints for the consumers registered above, using the
                    // names produced by the kebab-case formatter.
                    cfg.ConfigureEndpoints(context);
                });
            });

            return services;
        }

        private static IServiceCollection AddRabbitMqClientServices(this IServiceCollection services)
        {
            // TryAddSingleton keeps any earlier IDataReadResponseService registration, while the
            // other services are added unconditionally. Because they are singletons, each response
            // service is one instance shared by everything that resolves it.
            services.TryAddSingleton<IDataReadResponseService, DataReadResponseService>();
            services.AddTransient<IDataReadPublisherService, DataReadPublisherService>();
            services.AddSingleton<IConfigurationResponseService, ConfigurationResponseService>();
            services.AddTransient<IConfigurationPublisherService, ConfigurationPublisherService>();

            services.AddTransient<RabbitMqDataReadClient>();

            return services;
        }
    }
}
