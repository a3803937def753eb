using System.Net.Http.Headers;
using Origin.Client.Configuration;

namespace Origin.Client.Tests;

public class DependencyInjectionTests
{
    [Fact]
    public async Task AddOriginClient_GivesAClientWhoseCallsReachTheServer()
    {
        var origin = TestServer.NewOrigin();

        var status = await origin.Health.GetStatusAsync();

        Assert.Equal("healthy", status.Status);
        Assert.Contains("users", status.Components.Keys);
    }

    [Fact]
    public async Task Unauthorized_ReachesTheHostHandlerOnce_WithTheRejectedToken_AndTheRefreshedCallGoesThrough()
    {
        var seen = new List<string?>();
        string? freshToken = null;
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
