using Origin.Client.Configuration;
using Polly;
using Polly.Retry;

namespace Origin.Client;

/// <summary>
/// A DelegatingHandler that retries transient failures with exponential backoff
/// and jitter, skips non-idempotent POST requests, and lets the client options
/// handle a first 401 response before the request is sent again.
/// </summary>
public class RetryHandler : DelegatingHandler
{
    public const string IdempotencyKeyHeader = "Idempotency-Key";

    private readonly RetryPolicyOptions _options;
    private readonly OriginClientOptions? _clientOptions;
    private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;

    /// <summary>
    /// The client options, when given, handle a 401 for requests that carry no options of their own.
    /// </summary>
    public RetryHandler(HttpMessageHandler? innerHandler = null, RetryPolicyOptions? options = null, OriginClientOptions? clientOptions = null) : base(innerHandler ?? new HttpClientHandler())
    {
        _options = options ?? RetryPolicyOptions.Default;
        _clientOptions = clientOptions;
        _retryPolicy = BuildRetryPolicy();
    }

    private AsyncRetryPolicy<HttpResponseMessage> BuildRetryPolicy()
    {
        // A TaskCanceledException is retried only when its token was not cancelled, which
        // separates timeouts from caller cancellation.
        return Policy<HttpResponseMessage>
            .Handle<HttpRequestException>()
            .Or<TaskCanceledException>(ex => !ex.CancellationToken.IsCancellationRequested)
            .OrResult(r => IsRetryableStatusCode(r.StatusCode))
            .WaitAndRetryAsync(
                _options.MaxRetries,
                attempt => ComputeDelay(attempt),
                onRetryAsync: OnRetry
            );
    }

    /// <summary>
    /// Checks whether a POST request is non-idempotent and should NOT be retried.
    /// Callers who know their POST is idempotent can attach an
    /// Idempotency-Key header on the request or content.
    /// </summary>
    public static bool IsNonIdempotentPost(HttpRequestMessage request)
    {
        // Only POST is singled out; every other method goes through the retry policy.
        if (request.Method != HttpMethod.Post)
            return false;

        // An Idempotency-Key on either the request headers or the content headers marks the POST
        // as safe to retry.
        if (request.Headers.Contains(IdempotencyKeyHeader))
            return false;

        if (request.Content?.Headers.Contains(IdempotencyKeyHeader) == true)
            return false;

        return true;
    }

    /// <summary>
    /// Determines if an HTTP status code warrants a retry.
    /// Only retries on 429 (Too Many Requests), 503 (Service Unavailable),
    /// and 504 (Gateway Timeout).
    /// </summary>
    public static bool IsRetryableStatusCode(System.Net.HttpStatusCode statusCode)
    {
        // Other failure statuses, 500 and 502 among them, are returned at once without a retry.
        return statusCode == System.Net.HttpStatusCode.TooManyRequests
            || statusCode == System.Net.HttpStatusCode.ServiceUnavailable
            || statusCode == System.Net.HttpStatusCode.GatewayTimeout;
    }

    /// <summary>
    /// Computes the sleep duration for a given retry attempt using exponential
    /// backoff with jitter, capped at the configured maximum delay.
    /// </summary>
    public TimeSpan ComputeDelay(int attempt)
    {
        // With a base of 1s, attempt 1 waits 1s, attempt 2 waits 2s and attempt 3 waits 4s, before
        // jitter.
        double sleepSec = _options.BaseDelaySeconds * Math.Pow(2, attempt - 1);
        // Jitter is half the base step, so for attempt 3 with factor 1 it adds up to 2s, giving a
        // delay between 4s and 6s.
        double jitterSec = _options.JitterFactor * _options.BaseDelaySeconds * Math.Pow(2, attempt - 2);
        // Falls back to the shared generator when no Random is set.
        double totalSec = sleepSec + ((_options.Random ?? Random.Shared).NextDouble() * jitterSec);
        // The cap is applied after jitter, so a capped delay never exceeds MaxDelaySeconds.
        double cappedSec = Math.Min(totalSec, _options.MaxDelaySeconds);
        return TimeSpan.FromSeconds(cappedSec);
    }

    private Task OnRetry(DelegateResult<HttpResponseMessage> outcome, TimeSpan delay, int attempt, Context context)
    {
        // The status is used as the reason only when there was no exception; 503 fills in if the
        // result is missing.
        string reason = outcome.Exception is not null
            ? outcome.Exception.GetType().Name
            : $"HTTP {(int)(outcome.Result?.StatusCode ?? System.Net.HttpStatusCode.ServiceUnavailable)}";

        // The response being retried is discarded, so it is released here.
        outcome.Result?.Dispose();

        context.TryGetValue("RequestUrl", out var urlObj);
        string url = urlObj as string ?? "unknown";

        // The total shown counts the first try, so MaxRetries 5 is reported as six attempts.
        Console.WriteLine(
            $"[RetryHandler] Attempt {attempt}/{_options.MaxRetries + 1} failed ({reason}). " +
            $"Retrying in {delay.TotalSeconds:F1}s. " +
            $"Url={url}"
        );

        return Task.CompletedTask;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Skip retries for non-idempotent POST
        if (IsNonIdempotentPost(request))
        {
            // Sent exactly once; a failure or a retryable status goes straight back to the caller.
            return await base.SendAsync(request, cancellationToken);
        }

        var context = new Context
        {
            ["RequestUrl"] = request.RequestUri?.ToString() ?? string.Empty,
            ["Attempt"] = 0,
        };

        int attempt = 0;
        return await _retryPolicy.ExecuteAsync(async (ctx, ct) =>
        {
            attempt++;
            ctx["Attempt"] = attempt;

            // A request message cannot be sent twice, so every attempt after the first sends a
            // fresh copy.
            if (attempt > 1)
            {
                request = CloneRequest(request);
            }

            var response = await base.SendAsync(request, ct);

            // The unauthorized hook runs only on the first attempt, so the login gets at most one
            // chance to refresh.
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && attempt == 1)
            {
                var options = GetOptions(request) ?? _clientOptions;
                if (options != null)
                {
                    var handled = await options.RaiseUnauthorizedAsync(new UnauthorizedContext
                    {
                        Request = request,
                        Response = response,
                        AccessToken = GetAccessToken(request),
                    });

                    if (handled)
                    {
                        // The rejected response is released before a fresh copy of the request is
                        // sent, and only the second response is returned.
                        response.Dispose();
                        request = CloneRequest(request);
                        response = await base.SendAsync(request, ct);
                    }
                }
            }

            return response;
        }, context, cancellationToken);
    }

    /// <summary>
    /// Content is buffered into a byte array so the body can be sent again. Request options are not
    /// copied, so a clone carries no client options.
    /// </summary>
    private static HttpRequestMessage CloneRequest(HttpRequestMessage request)
    {
        if (request.Content != null)
        {
            var contentBytes = request.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
            var clone = new HttpRequestMessage(request.Method, request.RequestUri)
            {
                Content = new ByteArrayContent(contentBytes),
                Version = request.Version,
            };

            foreach (var (key, values) in request.Headers)
            {
                clone.Headers.TryAddWithoutValidation(key, values);
            }

            foreach (var (key, values) in request.Content.Headers)
            {
                clone.Content.Headers.TryAddWithoutValidation(key, values);
            }

            return clone;
        }

        var bodiless = new HttpRequestMessage(request.Method, request.RequestUri)
        {
            Version = request.Version,
        };

        foreach (var (key, values) in request.Headers)
        {
            bodiless.Headers.TryAddWithoutValidation(key, values);
        }

        return bodiless;
    }

    private static string? GetAccessToken(HttpRequestMessage request)
    {
        return request.Headers.Authorization?.Parameter;
    }

    private static OriginClientOptions? GetOptions(HttpRequestMessage request)
    {
        if (request.Options.TryGetValue(
            new HttpRequestOptionsKey<OriginClientOptions>("OriginClientOptions"),
            out var options))
        {
            return options;
        }
        return null;
    }
}
