/*
 * Runs the authentication client against the shared TestServer instance and checks each flow end
 * to end. The flows are password login, signup with the reset mail, refresh and logout,
 * passwordless, the token grants, userinfo, device, pushed and backchannel authorization, MFA
 * authenticators and push approvals, introspection, TokenManager's refresh-and-retry, and how the
 * raw connection turns error responses into exceptions. Most tests create an OriginClient with
 * NewOrigin and a new user with SignInNewUserAsync, then drive AuthenticationApiClient from
 * NewApi. Emails and phone numbers are randomized per test so tests sharing one server keep their
 * data apart.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Origin.Client.Authentication;
using Origin.Client.Authentication.Models;
using Origin.Client.Authentication.Models.Ciba;
using Origin.Client.Authentication.Models.Mfa;
using Origin.Client.Contracts;
using Origin.Client.Core.Exceptions;
using Origin.Client.Notifications;
using static Origin.Client.Tests.TestServer;

namespace Origin.Client.Tests;

/// <summary>The authentication API, through OriginClient.Auth, AuthenticationApiClient, TokenManager and OriginAuthClient.</summary>
public class AuthenticationTests
{
    /// <summary>
    /// Sent as redirect_uri to authorize and again at the code exchange; the code grants below pass
    /// the same value at both steps, since an authorization code is bound to the redirect URI it
    /// was issued for.
    /// </summary>
    private const string Redirect = "https://app.test/callback";

    /// <summary>
    /// The N format gives 32 hex digits without hyphens, so each call yields a new address whose
    /// local part is "a" plus those digits.
    /// </summary>
    private static string NewEmail() => $"a{Guid.NewGuid():N}@example.com";

    [Fact]
    public async Task Login_ThenCurrentUser_AndAWrongPasswordIsRefused()
    {
        var origin = NewOrigin();
        var (email, login) = await SignInNewUserAsync(origin);

        var me = await origin.Auth.GetCurrentUserAsync(login.AccessToken!);
        // A wrong password is expected to throw ErrorApiException carrying 401, not to return an
        // empty result.
        var refused = await Assert.ThrowsAsync<ErrorApiException>(() => origin.Auth.LoginAsync(new LoginRequest { Email = email, Password = "wrong" }));

        Assert.Equal((email, "Test User"), (me.Email, me.Name));
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
    }

    [Fact]
    public async Task Register_ThenChangePassword_MailsAResetLink()
    {
        var origin = NewOrigin();
        var email = NewEmail();

        var signup = await origin.Auth.RegisterAsync(new SignupUserRequest { ClientId = ClientId, Connection = "db", Email = email, Password = Password });
        // The returned message is expected to name the email, but the reset link itself only
        // travels by mail, so the test reads the newest outbox message addressed to this user.
        var message = await origin.Auth.ChangePasswordAsync(new ChangePasswordRequest { ClientId = ClientId, Connection = "db", Email = email });

        Assert.Equal(email, signup.Email);
        Assert.Contains(email, message);
        Assert.Contains("reset-password?ticket=", Instance.Outbox.Last(m => m.To == email).Text);
    }

    [Fact]
    public async Task Refresh_GivesNewTokens_AndLogoutRevokesTheRefreshToken()
    {
        var origin = NewOrigin();
        var (_, login) = await SignInNewUserAsync(origin);

        var refreshed = await origin.Auth.RefreshAsync(ClientId, ClientSecret, login.RefreshToken!);
        // Logout gets the refreshed refresh token, so that token, not the original one, must now
        // be refused with 400 invalid_grant.
        await origin.Auth.LogoutAsync(ClientId, ClientSecret, refreshed.RefreshToken!);
        var afterLogout = await Assert.ThrowsAsync<ErrorApiException>(() => origin.Auth.RefreshAsync(ClientId, ClientSecret, refreshed.RefreshToken!));

        Assert.NotEqual(login.AccessToken, refreshed.AccessToken);
        Assert.Equal((HttpStatusCode.BadRequest, "invalid_grant"), (afterLogout.StatusCode, afterLogout.Error));
    }

    [Fact]
    public async Task Passwordless_FlowStartVerifyStatus_AndTheEmailAndSmsCodeGrants()
    {
        var origin = NewOrigin();
        using var api = NewApi();
        var email = NewEmail();
        // GetInt32's upper bound is exclusive, so the suffix is always seven digits, giving a
        // twelve-character number such as +15551234567.
        var phone = "+1555" + RandomNumberGenerator.GetInt32(1_000_000, 9_999_999);

        var flow = await origin.Auth.StartPasswordlessAsync(new PasswordlessStartRequest { Email = email, ClientId = ClientId });
        var pending = await origin.Auth.GetPasswordlessStatusAsync(flow.FlowToken);
        // A wrong code is expected to come back as Verified false rather than as an exception, and
        // it must not end the flow, because the right code is accepted on the next line.
        var wrong = await origin.Auth.VerifyPasswordlessAsync(new PasswordlessVerifyRequest { FlowToken = flow.FlowToken, Code = "wrong" });
        var verified = await origin.Auth.VerifyPasswordlessAsync(new PasswordlessVerifyRequest { FlowToken = flow.FlowToken, Code = LastCode(email) });
        var done = await origin.Auth.GetPasswordlessStatusAsync(flow.FlowToken);
        // The same email now goes through AuthenticationApiClient's own passwordless endpoints;
        // each LastCode call comes after the call that sends a code to that email or phone.
        await api.StartPasswordlessEmailFlowAsync(Authenticated(new PasswordlessEmailRequest { Email = email, Type = PasswordlessEmailRequestType.Code }));
        var byEmail = await api.GetTokenAsync(Authenticated(new PasswordlessEmailTokenRequest { Email = email, Code = LastCode(email) }));
        var sms = await api.StartPasswordlessSmsFlowAsync(Authenticated(new PasswordlessSmsRequest { PhoneNumber = phone }));
        var bySms = await api.GetTokenAsync(Authenticated(new PasswordlessSmsTokenRequest { PhoneNumber = phone, Code = LastCode(phone) }));

        Assert.Equal(("email", "pending", "verified"), (flow.Channel, pending.Status, done.Status));
        Assert.False(wrong.Verified);
        Assert.True(verified.Verified && verified.AccessToken != null);
        Assert.Equal(phone, sms.PhoneNumber);
        Assert.NotNull(byEmail.IdToken);
        Assert.NotNull(bySms.IdToken);
    }

    [Fact]
    public async Task TokenGrants_CodePkceAndPassword_CarryCheckedIdTokens_AndAClientAssertionAuthenticates()
    {
        var origin = NewOrigin();
        var (email, _) = await SignInNewUserAsync(origin);
        using var api = NewApi();
        // EscapeDataString turns the at sign of the email into %40 so it stays one query value.
        var query = $"client_id={ClientId}&redirect_uri={Redirect}&login_hint={Uri.EscapeDataString(email)}";
        var verifier = "verifier-" + Guid.NewGuid();
        // The S256 challenge is the ASCII verifier hashed with SHA-256 (32 bytes) and base64url
        // encoded, 43 characters; the token step checks it against CodeVerifier.
        var challenge = Base64UrlEncoder.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));

        // The nonce sent to authorize is expected back as the nonce claim of the ID token from
        // this code.
        var code = (await AuthorizeAsync(query + "&nonce=n-1"))["code"];
        var byCode = await api.GetTokenAsync(Authenticated(new AuthorizationCodeTokenRequest { Code = code, RedirectUri = Redirect }));
        var pkceCode = (await AuthorizeAsync($"{query}&code_challenge={challenge}&code_challenge_method=S256"))["code"];
        var byPkce = await api.GetTokenAsync(new AuthorizationCodePkceTokenRequest { ClientId = ClientId, Code = pkceCode, RedirectUri = Redirect, CodeVerifier = verifier });
        var byPassword = await api.GetTokenAsync(Authenticated(new ResourceOwnerTokenRequest { Username = email, Password = Password, Scope = "openid" }));
        using var rsa = RSA.Create(2048);
        // Origin's RsaSecurityKey is qualified because Microsoft.IdentityModel.Tokens, also
        // imported, has a type of that name. A freshly made key is expected to authenticate
        // assertion-app, and this client credentials grant returns no ID token.
        var byAssertion = await api.GetTokenAsync(new ClientCredentialsTokenRequest { ClientId = "assertion-app", ClientAssertionSecurityKey = new Authentication.RsaSecurityKey(rsa), Scope = "reports" });

        Assert.Equal("n-1", new JsonWebToken(byCode.IdToken).GetClaim("nonce").Value);
        Assert.NotNull(byPkce.IdToken);
        Assert.Equal(email, new JsonWebToken(byPassword.IdToken).GetClaim("email").Value);
        Assert.Equal(("reports", null), (byAssertion.Scope, byAssertion.IdToken));
    }

    [Fact]
    public async Task UserInfo_ReadsTheAddress_ALocaleGivenAsAnObject_AndUpdatedAtGivenAsUnixSeconds()
    {
        using var api = NewApi();
        var email = NewEmail();
        // Address and locale are stored as nested objects; userinfo is expected to give the
        // address as a typed object but the locale as its raw JSON text.
        await api.SignupUserAsync(new SignupUserRequest
        {
            ClientId = ClientId, Connection = "db", Email = email, Password = Password, Name = "Grace Hopper",
            UserMetadata = new Dictionary<string, object> { ["address"] = new { locality = "Arlington", country = "US" }, ["locale"] = new { language = "en", region = "US" } },
        });
        var tokens = await api.GetTokenAsync(Authenticated(new ResourceOwnerTokenRequest { Username = email, Password = Password }));

        var info = await api.GetUserInfoAsync(tokens.AccessToken);

        Assert.Equal(("Grace Hopper", "Arlington", "US"), (info.FullName, info.Address.Locality, info.Address.Country));
        Assert.Equal("""{"language":"en","region":"US"}""", info.Locale);
        // UpdatedAt is given as Unix seconds and must come out as a UTC DateTime, falling between
        // one minute before now and one second after.
        Assert.Equal(DateTimeKind.Utc, info.UpdatedAt!.Value.Kind);
        Assert.InRange(info.UpdatedAt.Value, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddSeconds(1));
    }

    [Fact]
    public async Task DeviceFlow_IsPendingUntilTheUserApproves_ThenGivesTokens()
    {
        var origin = NewOrigin();
        var (email, _) = await SignInNewUserAsync(origin);
        using var api = NewApi();

        var device = await api.StartDeviceFlowAsync(new DeviceCodeRequest { ClientId = ClientId, Scope = "openid" });
        var tokenRequest = new DeviceCodeTokenRequest { ClientId = ClientId, DeviceCode = device.DeviceCode };
        // Before approval the token poll is expected to fail with authorization_pending rather
        // than return tokens.
        var pending = await Assert.ThrowsAsync<ErrorApiException>(() => api.GetTokenAsync(tokenRequest));
        // The complete verification URI already has a query, so login_hint is appended with an
        // ampersand; this plain GET stands in for the user's approval, after which the same token
        // request succeeds.
        using var browser = new HttpClient();
        (await browser.GetAsync($"{device.VerificationUriComplete}&login_hint={Uri.EscapeDataString(email)}")).EnsureSuccessStatusCode();
        var tokens = await api.GetTokenAsync(tokenRequest);

        Assert.Equal("authorization_pending", pending.Error);
        Assert.NotNull(tokens.IdToken);
    }

    [Fact]
    public async Task PushedAuthorizationRequest_StandsForItsParametersAtAuthorize()
    {
        var origin = NewOrigin();
        var (email, _) = await SignInNewUserAsync(origin);
        using var api = NewApi();

        var pushed = await api.PushedAuthorizationRequestAsync(Authenticated(new PushedAuthorizationRequest
        {
            ResponseType = AuthorizationResponseType.Code, RedirectUri = Redirect, Scope = "openid", State = "s-42", Nonce = "n-42",
        }));
        // Only client_id, request_uri and login_hint go to authorize, so state and nonce coming
        // back in the redirect and the ID token show the request URI stood for the pushed
        // parameters.
        var redirect = await AuthorizeAsync($"client_id={ClientId}&request_uri={Uri.EscapeDataString(pushed.RequestUri)}&login_hint={Uri.EscapeDataString(email)}");
        var tokens = await api.ExchangeAuthorizationCodeAsync(ClientId, ClientSecret, redirect["code"], Redirect);

        Assert.Equal("s-42", redirect["state"]);
        Assert.Equal("n-42", new JsonWebToken(tokens.IdToken).GetClaim("nonce").Value);
    }

    [Fact]
    public async Task Backchannel_WaitsForTheUsersApproval_ThenGivesTokens()
    {
        var origin = NewOrigin();
        var (email, _) = await SignInNewUserAsync(origin);
        using var api = NewApi();

        // The binding message is expected to reach the approver unchanged as the approval's
        // ChallengeData.
        var authorization = await api.ClientInitiatedBackchannelAuthorization(Authenticated(new ClientInitiatedBackchannelAuthorizationRequest { LoginHint = email, BindingMessage = "Pay 10 EUR", Scope = "openid" }));
        var tokenRequest = Authenticated(new ClientInitiatedBackchannelAuthorizationTokenRequest { AuthRequestId = authorization.AuthRequestId });
        var pending = await Assert.ThrowsAsync<ErrorApiException>(() => api.GetTokenAsync(tokenRequest));
        // The backchannel request appears among the pending MFA approvals under its auth request
        // ID, and approving it is what lets the next token poll succeed.
        var approval = (await api.GetPendingApprovalsAsync()).Single(a => a.RequestId == authorization.AuthRequestId);
        await api.ApproveMfaRequestAsync(new ApproveMfaRequest { RequestId = approval.RequestId });
        var tokens = await api.GetTokenAsync(tokenRequest);

        Assert.Equal("authorization_pending", pending.Error);
        Assert.Equal("Pay 10 EUR", approval.ChallengeData);
        Assert.NotNull(tokens.IdToken);
    }

    [Fact]
    public async Task MfaAuthenticators_AssociateListChallengeDelete_AndTheOtpOobAndRecoveryGrants()
    {
        var origin = NewOrigin();
        var (_, login) = await SignInNewUserAsync(origin);
        using var api = NewApi();
        // The login access token serves as the MFA token for every call below.
        var mfaToken = login.AccessToken!;
        var phone = "+1555" + RandomNumberGenerator.GetInt32(1_000_000, 9_999_999);

        var otp = await api.AssociateMfaAuthenticatorAsync(Authenticated(new MfaAuthenticatorRequest { MfaToken = mfaToken, AuthenticatorTypes = ["otp"] }));
        var sms = await api.AssociateMfaAuthenticatorAsync(Authenticated(new MfaAuthenticatorRequest { MfaToken = mfaToken, AuthenticatorTypes = ["oob"], OobChannels = ["sms"], PhoneNumber = phone }));
        // Totp turns the secret returned when the OTP authenticator was associated into the code
        // sent as Otp.
        var byOtp = await api.GetTokenAsync(Authenticated(new MfaOtpTokenRequest { MfaToken = mfaToken, Otp = Totp(otp.Secret!) }));
        var challenge = await api.MfaChallenge(Authenticated(new MfaChallengeRequest { MfaToken = mfaToken, ChallengeType = "oob" }));
        // The OOB grant needs both the challenge's OobCode and the binding code texted to the
        // phone.
        var byOob = await api.GetTokenAsync(Authenticated(new MfaOobTokenRequest { MfaToken = mfaToken, OobCode = challenge.OobCode!, BindingCode = LastCode(phone) }));
        // Spending a recovery code is expected to return a new one that differs from the code just
        // used.
        var byRecovery = await api.GetTokenAsync(Authenticated(new MfaRecoveryCodeRequest { MfaToken = mfaToken, RecoveryCode = otp.RecoveryCodes![0] }));
        // Listed before the delete, so it still holds both authenticators; the last assertion
        // lists again and expects only otp.
        var authenticators = await api.ListMfaAuthenticatorsAsync(mfaToken);
        await api.DeleteMfaAuthenticatorAsync(new DeleteMfaAuthenticatorRequest { AccessToken = mfaToken, AuthenticatorId = authenticators.Single(a => a.AuthenticatorType == "oob").Id });

        Assert.Equal(("oob", "sms"), (sms.AuthenticatorType, sms.OobChannel));
        Assert.NotNull(byOtp.IdToken);
        Assert.NotNull(byOob.AccessToken);
        Assert.NotEqual(otp.RecoveryCodes[0], byRecovery.RecoveryCode);
        // Order makes the check independent of the order the list is returned in.
        Assert.Equal(["oob", "otp"], authenticators.Select(a => a.AuthenticatorType).Order());
        Assert.Equal("otp", Assert.Single(await api.ListMfaAuthenticatorsAsync(mfaToken)).AuthenticatorType);
    }

    [Fact]
    public async Task MfaPushApprovals_PendingReadApproveDenyAndStatus()
    {
        // A new user ID per run keeps this test's approvals apart from others pending on the
        // shared server.
        var userId = "usr-" + Guid.NewGuid().ToString("N");
        using var push = new PushNotificationApiClient(Instance.Address);
        using var api = NewApi();
        await push.RegisterDeviceAsync(new RegisterDeviceRequest { UserId = userId, Platform = DevicePlatform.Ios, Token = "apns-" + userId });
        var ask = new SendPushNotificationRequest { UserId = userId, Type = NotificationType.MfaApproval, Title = "Sign-in", Body = "Is it you?" };
        // The same request sent twice yields two notifications, each expected to become its own
        // pending approval linked by PushNotificationId.
        var first = await push.SendNotificationAsync(ask);
        var second = await push.SendNotificationAsync(ask);

        var pending = (await api.GetPendingApprovalsAsync()).Where(a => a.UserId == userId).ToList();
        var (a, b) = (pending.Single(p => p.PushNotificationId == first.Id), pending.Single(p => p.PushNotificationId == second.Id));
        // ReadAtUtc shows up only in a new read of the list; a was fetched earlier and still holds
        // null.
        await api.MarkMfaRequestAsReadAsync(a.RequestId);
        var read = (await api.GetPendingApprovalsAsync()).Single(p => p.RequestId == a.RequestId);
        var approved = await api.ApproveMfaRequestAsync(new ApproveMfaRequest { RequestId = a.RequestId });
        var denied = await api.DenyMfaRequestAsync(new DenyMfaRequest { RequestId = b.RequestId, Reason = "not me" });
        // Approving after a denial is expected to report Success false, so a decided request
        // cannot be reversed.
        var approvedAfterDenial = await api.ApproveMfaRequestAsync(new ApproveMfaRequest { RequestId = b.RequestId });
        var status = await api.GetMfaRequestStatusAsync(a.RequestId);

        Assert.Null(a.ReadAtUtc);
        Assert.NotNull(read.ReadAtUtc);
        Assert.Equal((true, MfaApprovalStatus.Approved), (approved.Success, approved.Status));
        Assert.Equal((true, MfaApprovalStatus.Denied), (denied.Success, denied.Status));
        Assert.False(approvedAfterDenial.Success);
        Assert.Equal((MfaApprovalStatus.Approved, MfaApprovalDecision.Approved, userId), (status.Status, status.Decision, status.UserId));
    }

    [Fact]
    public async Task TokenHelpers_RefreshIntrospectRevoke_AndClientCredentials()
    {
        var origin = NewOrigin();
        var (_, login) = await SignInNewUserAsync(origin);
        using var api = NewApi();

        var refreshed = await api.RefreshAccessTokenAsync(ClientId, ClientSecret, login.RefreshToken!);
        // Only this introspection passes the access_token hint; the later ones omit it.
        var active = await api.IntrospectAsync(refreshed.AccessToken, ClientId, ClientSecret, "access_token");
        await api.RevokeTokenAsync(ClientId, ClientSecret, refreshed.AccessToken);
        // After revocation introspection is expected to report the token inactive rather than
        // throw.
        var revoked = await api.IntrospectAsync(refreshed.AccessToken, ClientId, ClientSecret);
        var service = await api.ClientCredentialsAsync(ClientId, ClientSecret);
        var serviceInfo = await api.IntrospectAsync(service.AccessToken, ClientId, ClientSecret);

        Assert.Equal((true, "access", (await origin.Auth.GetCurrentUserAsync(login.AccessToken!)).Id), (active.Active, active.TokenType, active.UserId));
        Assert.False(revoked.Active);
        // A client credentials token has no user, and its subject is the client ID itself.
        Assert.Equal((true, null, ClientId), (serviceInfo.Active, serviceInfo.UserId, serviceInfo.Subject));
    }

    [Fact]
    public async Task TokenManager_RetriesOnceAfterA401_WithARefreshedToken()
    {
        var origin = NewOrigin();
        var (_, login) = await SignInNewUserAsync(origin);
        using var api = NewApi();
        // Revoking the still-valid access token makes the first call return 401, so the manager's
        // retry path is what runs.
        await api.RevokeTokenAsync(ClientId, ClientSecret, login.AccessToken!);
        using var manager = new TokenManager(api, ClientId, ClientSecret);
        // With an hour left on the token, the 401, not its expiry, is what prompts the refresh.
        manager.SetTokens(new AccessTokenResponse { AccessToken = login.AccessToken!, RefreshToken = login.RefreshToken, ExpiresIn = 3600 });
        var tried = new List<string>();

        var info = await manager.SendWithAutoRefreshAsync(token =>
        {
            tried.Add(token);
            return api.GetUserInfoAsync(token);
        });

        // Exactly two calls, the rejected token and then the refreshed one; a third would mean
        // more than one retry.
        Assert.Equal(2, tried.Count);
        Assert.Equal(login.AccessToken, tried[0]);
        Assert.NotEqual(tried[0], tried[1]);
        Assert.NotEmpty(info.UserId);
    }

    [Fact]
    public async Task TokenManager_WithoutARefreshToken_CannotRefresh_AndAFailedRefreshKeepsTheTokensAndRethrowsThe401()
    {
        using var api = NewApi();
        using var manager = new TokenManager(api, ClientId, ClientSecret);
        // With no tokens set, RefreshAsync is expected to return false rather than throw.
        var noRefreshToken = await manager.RefreshAsync();
        manager.SetTokens(new AccessTokenResponse { AccessToken = "unknown-access", RefreshToken = "unknown-refresh", ExpiresIn = 3600 });

        // Both tokens are unknown to the server, so the refresh after the 401 fails too; the
        // manager must rethrow the 401 and keep the tokens it had.
        var rejected = await Assert.ThrowsAsync<ErrorApiException>(() => manager.SendWithAutoRefreshAsync(token => api.GetUserInfoAsync(token)));

        Assert.False(noRefreshToken);
        Assert.Equal(HttpStatusCode.Unauthorized, rejected.StatusCode);
        Assert.Equal("unknown-access", await manager.GetAccessTokenAsync());
    }

    [Fact]
    public async Task OriginAuthClient_RefreshesAStaleTokenThroughItsAuthentication_AndASecondDisposeDoesNothing()
    {
        var origin = NewOrigin();
        var (email, _) = await SignInNewUserAsync(origin);
        // Not wrapped in using because Dispose is called twice below, and the second call must not
        // throw.
        var client = new OriginAuthClient(Instance.Address, ClientId, ClientSecret);
        var tokens = await client.Authentication.GetTokenAsync(Authenticated(new ResourceOwnerTokenRequest { Username = email, Password = Password }));
        // A 30-second lifetime is expected to count as stale, since the next GetAccessTokenAsync
        // must return a different, refreshed token.
        client.Tokens!.SetTokens(new AccessTokenResponse { AccessToken = tokens.AccessToken, RefreshToken = tokens.RefreshToken, ExpiresIn = 30 });

        var access = await client.Tokens.GetAccessTokenAsync();
        var info = await client.Authentication.GetUserInfoAsync(access);
        client.Dispose();
        client.Dispose();

        Assert.NotEqual(tokens.AccessToken, access);
        Assert.Equal(email, info.Email);
    }

    [Fact]
    public async Task Connection_TurnsAnErrorStatusIntoErrorApiException_WithJsonOrPlainBodies()
    {
        // Used on its own, so the exceptions checked here come straight from the connection.
        using var connection = new HttpClientAuthenticationConnection();

        // An unknown flow gives 404 with a JSON body whose error fields land on the exception; a
        // POST to health gives 405 with a plain body, which must still become an ErrorApiException
        // carrying the status.
        var json = await Assert.ThrowsAsync<ErrorApiException>(() => connection.GetAsync<string>(new Uri(Instance.Address, "v1/auth/passwordless/unknown/status")));
        var plain = await Assert.ThrowsAsync<ErrorApiException>(() => connection.SendAsync<string>(HttpMethod.Post, new Uri(Instance.Address, "health"), null));

        Assert.Equal((HttpStatusCode.NotFound, "not_found", "unknown flow"), (json.StatusCode, json.Error, json.ErrorDescription));
        Assert.Equal(HttpStatusCode.MethodNotAllowed, plain.StatusCode);
    }
}
