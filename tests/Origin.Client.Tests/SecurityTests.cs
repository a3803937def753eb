using System.Security.Cryptography;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Origin.Client.Authentication.Models;
using Origin.Client.Authentication.Tokens;
using Origin.Client.Configuration;
using Origin.Client.Security;
using Origin.Client.Tenants;
using OriginRsaKey = Origin.Client.Authentication.RsaSecurityKey;

namespace Origin.Client.Tests;

/// <summary>Rules that refuse a call before any request is sent, and the client assertion's signature.</summary>
public class SecurityTests
{
    [Fact]
    public void TenantContext_SetScope_ChecksTheTenantId_AndReportsTheChange()
    {
        var context = new TenantContext();
        var changes = new List<TenantScopeChangedEventArgs>();
        context.ScopeChanged += (_, change) => changes.Add(change);

        // An operator scope needs a non-empty tenant id, and the platform scope takes none.
        // Refused calls raise no ScopeChanged.
        Assert.Throws<ArgumentException>(() => context.SetScope(TenantScope.TenantOperator, ""));
        Assert.Throws<ArgumentException>(() => context.SetScope(TenantScope.PlatformOperator, "t-1"));
        context.SetScope(TenantScope.TenantOperator, "t-1");
        context.SetScope(TenantScope.PlatformOperator);

        // A new context starts as TenantUser with no tenant id.
        Assert.Equal(
            [(TenantScope.TenantUser, null, TenantScope.TenantOperator, "t-1"), (TenantScope.TenantOperator, "t-1", TenantScope.PlatformOperator, null)],
            changes.Select(c => (c.PreviousScope, c.PreviousTenantId, c.NewScope, c.NewTenantId)));
    }

    [Fact]
    public async Task Tenants_RefuseAnInsufficientScope_WithoutSendingARequest()
    {
        var server = new ScriptedServer();
        // The scripted server answers every call with 200 and an empty JSON object.
        using var origin = new OriginClient(new HttpClient(server), new OriginClientOptions { BaseUrl = "http://origin.test" });
        origin.Options.TenantContext.SetScope(TenantScope.TenantOperator, "t-1");

        // Create is refused on the client. The settings update for the operator's own tenant goes
        // through and is the only call counted.
        var refused = await Assert.ThrowsAsync<InsufficientScopeException>(() => origin.Tenants.CreateAsync(new CreateTenantRequest { Name = "New" }));
        await origin.Tenants.UpdateSettingsAsync("t-1", new UpdateTenantSettingsRequest());

        Assert.Equal(("tenants.create", TenantScope.TenantOperator, TenantScope.PlatformOperator), (refused.Operation, refused.CurrentScope, refused.RequiredScope));
        Assert.Equal(1, server.Calls);
    }

    [Fact]
    public async Task Calls_WithoutWhatTheyNeed_AreRefusedBeforeAnyRequest()
    {
        var server = new ScriptedServer();
        // An empty ClientId and a whitespace PermissionsToken both count as absent.
        using var origin = new OriginClient(new HttpClient(server), new OriginClientOptions { BaseUrl = "http://origin.test", ClientId = "", PermissionsToken = " " });

        await Assert.ThrowsAsync<InvalidOperationException>(() => origin.Permissions.ListUserPermissionsAsync("usr-1"));
        await Assert.ThrowsAsync<ArgumentException>(() => origin.Mfa.VerifyAsync("", "123456"));
        await Assert.ThrowsAsync<ArgumentException>(() => origin.Mfa.VerifyAsync("chl-1", ""));
        await Assert.ThrowsAsync<ArgumentException>(() => origin.Tokens.RevokeAsync(""));
        // StoreAsync throws before it returns a task, hence Throws rather than ThrowsAsync.
        Assert.Throws<InvalidOperationException>(() => origin.Tokens.StoreAsync(new AccessTokenResponse { AccessToken = "a" }));
        await Assert.ThrowsAsync<InvalidOperationException>(() => origin.Tokens.RefreshAsync());

        Assert.Equal(0, server.Calls);
    }

    [Fact]
    public async Task ClientAssertion_VerifiesWithThePublicHalfOfTheKey_WhichSignsRs256Only()
    {
        using var rsa = RSA.Create(2048);
        // The alias separates the client's key type from the IdentityModel type of the same name.
        var key = new OriginRsaKey(rsa);

        // Issuer and subject are both the client id, and the audience is the authority.
        var assertion = new JwtTokenFactory(key, "RS256").GenerateToken("client-1", "client-1", "https://origin.test/");
        var result = await new JsonWebTokenHandler().ValidateTokenAsync(assertion, new TokenValidationParameters
        {
            ValidIssuer = "client-1", ValidAudience = "https://origin.test/",
            IssuerSigningKey = new Microsoft.IdentityModel.Tokens.RsaSecurityKey(rsa.ExportParameters(false)),
        });

        Assert.True(result.IsValid, result.Exception?.Message);
        Assert.Equal("client-1", result.ClaimsIdentity.FindFirst("sub")?.Value);
        // The key signs only RS256, and any other algorithm is refused.
        Assert.Throws<NotSupportedException>(() => key.SignData([1, 2, 3], "HS256"));
    }
}
