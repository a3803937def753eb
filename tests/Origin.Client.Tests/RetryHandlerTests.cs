using System.Net;

namespace Origin.Client.Tests;

public class RetryHandlerTests
{
    /// <summary>
    /// MaxRetries 2 allows three calls in all. With no jitter the delays are fixed, and short ones
    /// keep the tests quick.
    /// </summary>
    private static readonly RetryPolicyOptions Fast = new() { MaxRetries = 2, BaseDelaySeconds = 0.01, MaxDelaySeconds = 0.05, JitterFactor = 0 };

    [Theory]
    [InlineData(HttpStatusCode.TooManyRequests, 3)]
    [InlineData(HttpStatusCode.ServiceUnavailable, 3)]
    [InlineData(HttpStatusCode.GatewayTimeout, 3)]
    [InlineData(HttpStatusCode.InternalServerError, 1)]
    public async Task TransientStatuses_AreRetriedUpToMaxRetries_OtherFailuresReturnAtOnce(HttpStatusCode status, int expectedCalls)
    {
        // Four failures are scripted, one more than the handler can use, so the last response is
        // still the failure.
        var server = new ScriptedServer(status, status, status, status);
        using var http = new HttpClient(new RetryHandler(server, Fast));
        http.DefaultRequestHeaders.Authorization = new("Bearer", "token-1");

        var response = await http.GetAsync("http://origin.test/v1/users/me");

        Assert.Equal(status, response.StatusCode);
        Assert.Equal(expectedCalls, server.Calls);
        // Retries must carry the original bearer token.
        Assert.Equal("token-1", server.Authorization);
    }

    [Fact]
    public async Task Post_IsSentOnce_UnlessItCarriesAnIdempotencyKey()
    {
        var once = new ScriptedServer(HttpStatusCode.ServiceUnavailable);
        var keyed = new ScriptedServer(HttpStatusCode.ServiceUnavailable);
        using var plain = new HttpClient(new RetryHandler(once, Fast));
        using var idempotent = new HttpClient(new RetryHandler(keyed, Fast));
        // Only this request carries an idempotency key. The server fails just its first call, so
        // the retry gets 200.
        var request = new HttpRequestMessage(HttpMethod.Post, "http://origin.test/v1/users") { Content = new StringContent("{}") };
        request.Headers.Add(RetryHandler.IdempotencyKeyHeader, "key-1");

        // A POST without a key could repeat a side effect, so the 503 comes back after one call.
        var first = await plain.PostAsync("http://origin.test/v1/users", new StringContent("{}"));
        var second = await idempotent.SendAsync(request);

        Assert.Equal((HttpStatusCode.ServiceUnavailable, 1), (first.StatusCode, once.Calls));
        Assert.Equal((HttpStatusCode.OK, 2), (second.StatusCode, keyed.Calls));
    }

    [Fact]
    public void ComputeDelay_GrowsExponentially_AndIsCappedAtMaxDelay()
    {
        // Delay is base × 2^(attempt−1), capped: 1, 2, 4, then 8 capped to 5 seconds.
        var handler = new RetryHandler(options: new RetryPolicyOptions { BaseDelaySeconds = 1, MaxDelaySeconds = 5, JitterFactor = 0 });

        Assert.Equal(TimeSpan.FromSeconds(1), handler.ComputeDelay(1));
        Assert.Equal(TimeSpan.FromSeconds(2), handler.ComputeDelay(2));
        Assert.Equal(TimeSpan.FromSeconds(4), handler.ComputeDelay(3));
        Assert.Equal(TimeSpan.FromSeconds(5), handler.ComputeDelay(4));
    }
}
