/*
 * Exercises IdTokenValidator on tokens signed with an in-memory RSA key, served as a JWKS through
 * a fake connection so no key endpoint is needed. IdToken builds a token with fixed issuer,
 * audience, nonce and organization claims, and Validate checks it against matching requirements,
 * each time with a new validator and connection. The last test puts the same fake into
 * AuthenticationApiClient, so ID tokens from the test server are checked against a key they were
 * not signed with.
 */
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Origin.Client.Authentication;
using Origin.Client.Authentication.Models;
using Origin.Client.Authentication.Tokens;

namespace Origin.Client.Tests;

public class IdTokenValidatorTests
{
    private const string Issuer = "https://origin.test/", Audience = "client-1";
    private static readonly RSA IssuerKey = RSA.Create(2048);

    /// <summary>Serves the JWKS of <see cref="IssuerKey"/> and counts the fetches; sends everything else for real.</summary>
    private sealed class JwksConnection : IAuthenticationConnection
    {
        private readonly HttpClientAuthenticationConnection _real = new();

        public int Fetches { get; private set; }

        public Task<T?> GetAsync<T>(Uri uri, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
        {
            // Each GetAsync call counts as a fetch whatever its URI, and the JWKS comes back as a
            // JSON string; the cast through object only succeeds when T is string.
            Fetches++;
            var key = IssuerKey.ExportParameters(false);
            var jwks = JsonSerializer.Serialize(new { keys = new[] { new { kty = "RSA", kid = "k1", n = Base64UrlEncoder.Encode(key.Modulus), e = Base64UrlEncoder.Encode(key.Exponent) } } });
            return Task.FromResult((T?)(object)jwks);
        }

        public Task<T?> SendAsync<T>(HttpMethod method, Uri uri, object? body, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
            => _real.SendAsync<T>(method, uri, body, headers, cancellationToken);
    }

    /// <summary>
    /// Issued and valid from ten minutes before expiry, so the default token was issued five
    /// minutes ago and lasts five more. Microsoft's RsaSecurityKey is spelled out because
    /// Origin.Client.Authentication has one too, and KeyId k1 matches the served JWKS entry.
    /// </summary>
    private static string IdToken(RSA? signer = null, string audience = Audience, DateTime? expires = null)
    {
        var expiry = expires ?? DateTime.UtcNow.AddMinutes(5);
        return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = Issuer, Audience = audience, IssuedAt = expiry.AddMinutes(-10), NotBefore = expiry.AddMinutes(-10), Expires = expiry,
            Claims = new Dictionary<string, object> { ["nonce"] = "n-1", ["org_id"] = "org_123", ["org_name"] = "Acme" },
            SigningCredentials = new SigningCredentials(new Microsoft.IdentityModel.Tokens.RsaSecurityKey(signer ?? IssuerKey) { KeyId = "k1" }, SecurityAlgorithms.RsaSha256),
        });
    }

    private static Task Validate(string token, string? nonce = null, string? organization = null)
        => new IdTokenValidator(new OpenIdConnectDocumentRetriever(new JwksConnection()))
            .Assert(new IdTokenRequirements(JwtSignatureAlgorithm.RS256, Issuer, Audience, TimeSpan.FromMinutes(1), nonce, organization), token, null);

    [Fact]
    public async Task AValidToken_Passes_WithItsNonce_AndItsOrganizationByIdOrByName()
    {
        await Validate(IdToken(), "n-1", "org_123");
        // Matched against org_name regardless of case, so a differently cased name still passes.
        await Validate(IdToken(), organization: "ACME");
    }

    [Fact]
    public async Task Refuses_AForeignSignature_AnotherAudience_AnExpiredToken_AndEveryMismatch()
    {
        using var foreignKey = RSA.Create(2048);

        await Assert.ThrowsAsync<SecurityTokenException>(() => Validate(IdToken(foreignKey)));
        await Assert.ThrowsAsync<SecurityTokenException>(() => Validate(IdToken(audience: "client-2")));
        // Expired five minutes ago, well beyond the one-minute span passed to IdTokenRequirements.
        await Assert.ThrowsAsync<SecurityTokenException>(() => Validate(IdToken(expires: DateTime.UtcNow.AddMinutes(-5))));
        Assert.Equal("Nonce mismatch", (await Assert.ThrowsAsync<SecurityTokenException>(() => Validate(IdToken(), nonce: "n-2"))).Message);
        // The expected messages show that a value shaped like org_999 is compared as an ID and any
        // other value as a name.
        Assert.Equal("Organization ID mismatch", (await Assert.ThrowsAsync<SecurityTokenException>(() => Validate(IdToken(), organization: "org_999"))).Message);
        Assert.Equal("Organization name mismatch", (await Assert.ThrowsAsync<SecurityTokenException>(() => Validate(IdToken(), organization: "Globex"))).Message);
    }

    [Fact]
    public async Task AnUnsupportedAlgorithm_FailsBeforeAnyJwksFetch()
    {
        var connection = new JwksConnection();
        var validator = new IdTokenValidator(new OpenIdConnectDocumentRetriever(connection));

        await Assert.ThrowsAsync<SecurityTokenException>(() =>
            validator.Assert(new IdTokenRequirements(JwtSignatureAlgorithm.HS256, Issuer, Audience, TimeSpan.Zero, null, null), IdToken(), "secret"));

        // Zero fetches shows the HS256 requirement is refused before any key is looked up.
        Assert.Equal(0, connection.Fetches);
    }

    [Fact]
    public async Task AuthenticationApiClient_RefusesATokenResponseWhoseIdTokenTheIssuersKeysDoNotVerify()
    {
        var (email, _) = await TestServer.SignInNewUserAsync(TestServer.NewOrigin());
        // The fake serves a key the test server did not sign with, so the password grant's ID
        // token must fail verification and GetTokenAsync must throw.
        using var api = new AuthenticationApiClient(TestServer.Instance.Address, new JwksConnection());

        await Assert.ThrowsAsync<SecurityTokenException>(() =>
            api.GetTokenAsync(TestServer.Authenticated(new ResourceOwnerTokenRequest { Username = email, Password = TestServer.Password })));
    }
}
