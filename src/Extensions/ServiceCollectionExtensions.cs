using System;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using Origin.Client.Configuration;

namespace Origin.Client.Extensions;

/// <summary>
/// Extension methods for registering Origin client in dependency injection.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Adds Origin platform client to the service collection.
    /// </summary>
    public static IServiceCollection AddOriginClient(this IServiceCollection services, Action<OriginClientOptions> configure, string? httpClientName = null)
    {
        var options = new OriginClientOptions();
        // The configure callback runs once, at registration, not on each resolution.
        configure(options);

        return AddOriginClientCore(services, options, httpClientName);
    }

    /// <summary>
    /// Adds Origin platform client with options.
    /// </summary>
    public static IServiceCollection AddOriginClient(this IServiceCollection services, OriginClientOptions options, string? httpClientName = null)
    {
        return AddOriginClientCore(services, options, httpClientName);
    }

    /// <summary>
    /// Adds Origin authentication client.
    /// </summary>
    public static IServiceCollection AddOriginAuth(this IServiceCollection services, string baseUrl, string clientId, string? clientSecret = null, string? httpClientName = null)
    {
        return services.AddOriginClient(options =>
        {
            options.BaseUrl = baseUrl;
            options.ClientId = clientId;
            options.ClientSecret = clientSecret;
        }, httpClientName);
    }

    private static IServiceCollection AddOriginClientCore(IServiceCollection services, OriginClientOptions options, string? httpClientName)
    {
        // An explicit httpClientName takes precedence over options.HttpClientName.
        var clientName = httpClientName ?? options.HttpClientName;

        // Register HTTP client with retry policy
        services.AddHttpClient(clientName, client =>
        {
            // This runs each time a named client is created, so a BaseUrl that is not an absolute
            // URI throws UriFormatException then, not during registration.
            client.BaseAddress = new Uri(options.BaseUrl);
            // HttpClient rejects a zero or negative timeout, so TimeoutSeconds must be above 0.
            client.Timeout = TimeSpan.FromSeconds(options.TimeoutSeconds);

            // Default headers
            if (!options.ValidateSslCertificates)
            {
                // Header signalling that SSL validation is disabled
                client.DefaultRequestHeaders.Add("X-Skip-Ssl-Validation", "1");
            }
        })
        // The RetryHandler is the primary handler: it holds its own HttpClientHandler, which a
        // handler added with AddHttpMessageHandler must not.
        .ConfigurePrimaryHttpMessageHandler(_ => new RetryHandler(new HttpClientHandler(), BuildRetryOptions(options), options));

        // Register Origin client
        services.AddSingleton(options);
        // Scoped, so each scope gets its own OriginClient with a fresh HttpClient from the
        // factory.
        services.AddScoped<OriginClient>(sp =>
        {
            var httpClientFactory = sp.GetRequiredService<IHttpClientFactory>();
            var httpClient = httpClientFactory.CreateClient(clientName);
            // Every OriginClient shares the same options instance that was registered as a
            // singleton.
            return new OriginClient(httpClient, options);
        });

        return services;
    }

    private static RetryPolicyOptions BuildRetryOptions(OriginClientOptions options)
    {
        return new RetryPolicyOptions
        {
            MaxRetries = 5,
            BaseDelaySeconds = 1.0,
            MaxDelaySeconds = 32.0,
            JitterFactor = 1.0,
            Random = Random.Shared
        };
    }
}
