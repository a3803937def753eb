/*
 * Checks that AddOriginAuth yields an OriginClient whose calls reach the test server, and that a
 * 401 on an ordinary call goes to the host's OnUnauthorizedAsync handler, which may repair the
 * request and send it again.
 */
using System.Net.Http.Headers;
using Microsoft.Extensions.DependencyInjection;
using Origin.Client.Extensions;

namespace Origin.Client.Tests;

public class DependencyInjectionTests
{
    [Fact]
    public async Task AddOriginAuth_GivesAClientWhoseCallsReachTheServer()
    {
        var services = new ServiceCollection();
        services.AddOriginAuth(TestServer.BaseUrl, TestServer.ClientId, TestServer.ClientSecret);
        var origin = services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<OriginClient>();

        Assert.True(await origin.Health.PingAsync());
        Assert.Equal(TestServer.ClientId, origin.Options.ClientId);
    }

    [Fact]
    public async Task Unauthorized_ReachesTheHostHandlerOnce_WithTheRejectedToken_AndTheRefreshedCallGoesThrough()
    {
        var seen = new List<string?>();
        string? freshToken = null;
        // The handler reads freshToken when it runs, so assigning it after sign-in still works;
        // swapping the Authorization header and returning true is what sends the rejected call
        // once more.
        var origin = TestServer.NewOrigin(options => options.OnUnauthorizedAsync += context =>
        {
            seen.Add(context.AccessToken);
            context.Request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", freshToken);
            return Task.FromResult(true);
        });
        var (email, login) = await TestServer.SignInNewUserAsync(origin);
        freshToken = login.AccessToken;
        origin.HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "stale-token");

        var me = await origin.Users.GetCurrentUserAsync();

        Assert.Equal(email, me.Email);
        Assert.Equal(["stale-token"], seen);
    }
}
