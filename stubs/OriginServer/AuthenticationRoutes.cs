/*
 * Registers the authorization server's routes on a WebApplication and answers them from stores
 * shared across the partial class, each keyed by value. _grants holds, among others, codes, device
 * codes, request URIs, passwordless entries, out-of-band codes and sign-in challenges, told apart
 * by Kind; _tokens, _sessions, _users and _approvals hold the rest. MapAuthentication registers
 * the routes and ends by calling MapOriginSignIn. TokenAsync checks the client once through
 * AuthenticateClient, then picks a branch by grant_type. Several branches consume a grant through
 * TakeGrant or Rotate and pass the user to Issue, which opens a session when none is given, stores
 * the tokens and signs an id token when openid is in scope.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Origin.StandIn;

/// <summary>
/// The authorization server: OAuth 2.0 / OpenID Connect endpoints (snake_case JSON at the root,
/// camelCase under /realms/origin), the browser-side /authorize and /device pages, and the Origin
/// sign-in calls under /v1/auth.
/// Clients are not registered ahead: the first secret a client id shows is remembered and required
/// from then on; a client assertion is accepted when its iss, sub, aud and exp claims fit.
/// </summary>
public sealed partial class OriginStandIn
{
    private const string GrantPrefix = "urn:origin:params:oauth:grant-type:";

    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, Factor> _authenticators = new();

    private sealed record TokenSet(string AccessToken, string TokenType, int ExpiresIn, string? RefreshToken, string? IdToken, string? Scope, string? RecoveryCode = null);

    private static string Issuer(HttpRequest request) => $"{request.Scheme}://{request.Host}/";

    private void MapAuthentication(WebApplication app)
    {
        app.MapGet("/.well-known/jwks.json", () =>
        {
            var key = _signingKey.ExportParameters(false);
            return Json(new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = _keyId, n = Base64Url(key.Modulus!), e = Base64Url(key.Exponent!) } } });
        });
        app.MapGet("/realms/origin/.well-known/openid-configuration", (HttpRequest request) =>
        {
            var root = Issuer(request);
            // OpenID Connect Discovery marks response_types_supported, subject_types_supported and
            // id_token_signing_alg_values_supported as required; this document leaves them out.
            return SnakeJson(new
            {
                Issuer = root + "realms/origin",
                AuthorizationEndpoint = root + "authorize",
                TokenEndpoint = root + "realms/origin/oauth/token",
                UserinfoEndpoint = root + "userinfo",
                JwksUri = root + ".well-known/jwks.json",
                RevocationEndpoint = root + "realms/origin/oauth/revoke",
                ScopesSupported = new[] { "openid", "profile", "email", "offline_access" },
                GrantTypesSupported = new[] { "authorization_code", "client_credentials", "refresh_token", "password" },
            });
        });

        foreach (var (prefix, realm) in new[] { ("", false), ("/realms/origin", true) })
        {
            app.MapPost(prefix + "/oauth/token", (HttpRequest request) => TokenAsync(request, realm));
            app.MapPost(prefix + "/oauth/revoke", async (HttpRequest request) =>
            {
                var p = await ReadParamsAsync(request);
                if (AuthenticateClient(p, request, false) is { } error) return error;
                // RFC 7009: an unknown token is not an error.
                if (Str(p, "token") is { } value && _tokens.TryGetValue(value, out var token) && token.ClientId == Str(p, "client_id"))
                    token.Revoked = true;
                return Results.Ok();
            });
            app.MapPost(prefix + "/oauth/introspect", async (HttpRequest request) =>
            {
                var p = await ReadParamsAsync(request);
                if (AuthenticateClient(p, request, false) is { } error) return error;
                var token = FindToken(Str(p, "token"));
                // The expiry and issue time go out under their own names (expires_at and issued_at
                // at the root), not as the exp and iat members that RFC 7662 defines.
                var result = token == null
                    ? (object)new { Active = false }
                    : new
                    {
                        Active = true, TokenId = token.Id, token.UserId, token.ClientId, Subject = token.UserId ?? token.ClientId, token.Issuer,
                        token.Scope, token.TokenType, IssuedAt = token.CreatedAt, token.ExpiresAt, token.SessionId,
                    };
                return realm ? Json(result) : SnakeJson(result);
            });
        }

        // The user agent's side of the code flow: the user named by login_hint signs in and is sent
        // back to redirect_uri with a code. A request_uri from a pushed authorization request stands
        // for the parameters it holds.
        app.MapGet("/authorize", (HttpRequest request) =>
        {
            var p = new JsonObject(request.Query.Select(q => KeyValuePair.Create(q.Key, (JsonNode?)JsonValue.Create(q.Value.ToString()))));
            if (Str(p, "request_uri") is { } requestUri)
            {
                if (!_grants.TryRemove(requestUri, out var pushed) || pushed.Kind != "par" || pushed.Expired) return Error(400, "invalid_request_uri");
                foreach (var (name, value) in pushed.Params) p[name] = value?.DeepClone();
            }

            var user = FindUser(Str(p, "login_hint"));
            if (user == null || Str(p, "redirect_uri") is not { } redirect || Str(p, "client_id") is not { } clientId) return Error(400, "invalid_request", "client_id, redirect_uri and a known login_hint are required");
            var code = NewSecret();
            _grants[code] = new Grant { Kind = "code", ClientId = clientId, UserId = user.Id, Params = p };
            var state = Str(p, "state") is { } s ? "&state=" + Uri.EscapeDataString(s) : "";
            return Results.Redirect($"{redirect}{(redirect.Contains('?') ? '&' : '?')}code={Uri.EscapeDataString(code)}{state}");
        });
        // The verification page of the device flow: the user named by login_hint approves the user code.
        app.MapGet("/device", (string user_code, string login_hint) =>
        {
            var grant = _grants.Values.FirstOrDefault(g => g.Kind == "device" && g.Code == user_code && !g.Expired);
            if (grant == null || FindUser(login_hint) is not { } user) return Error(404, "not_found", "unknown user code or user");
            grant.UserId = user.Id;
            grant.Status = "approved";
            return Results.Text($"Device approved for {user.Email}.");
        });

        app.MapPost("/oauth/device/code", async (HttpRequest request) =>
        {
            var p = await ReadParamsAsync(request);
            if (AuthenticateClient(p, request, false) is { } error) return error;
            var deviceCode = NewSecret();
            var userCode = Convert.ToHexString(RandomNumberGenerator.GetBytes(4));
            _grants[deviceCode] = new Grant { Kind = "device", ClientId = Str(p, "client_id"), Code = userCode, Params = p };
            var uri = Issuer(request) + "device";
            return SnakeJson(new { DeviceCode = deviceCode, UserCode = userCode, VerificationUri = uri, VerificationUriComplete = uri + "?user_code=" + userCode, ExpiresIn = 600, Interval = 5 });
        });
        app.MapPost("/oauth/par", async (HttpRequest request) =>
        {
            var p = await ReadParamsAsync(request);
            if (AuthenticateClient(p, request, false) is { } error) return error;
            if (Str(p, "response_type") == null || Str(p, "redirect_uri") == null) return Error(400, "invalid_request", "response_type and redirect_uri are required");
            var requestUri = "urn:ietf:params:oauth:request_uri:" + NewSecret();
            _grants[requestUri] = new Grant { Kind = "par", ClientId = Str(p, "client_id"), ExpiresAt = DateTime.UtcNow.AddSeconds(90), Params = p };
            return SnakeJson(new { RequestUri = requestUri, ExpiresIn = 90 }, 201);
        });
        // Backchannel authorization: the user approves or denies through the MFA push approvals.
        app.MapPost("/bc-authorize", async (HttpRequest request) =>
        {
            var p = await ReadParamsAsync(request);
            if (AuthenticateClient(p, request, false) is { } error) return error;
            if (FindUser(Str(p, "login_hint")) is not { } user) return Error(400, "unknown_user_id");
            var approval = new Approval { UserId = user.Id, TenantId = user.TenantId, ChallengeData = Str(p, "binding_message"), ClientId = Str(p, "client_id"), Scope = Str(p, "scope") };
            _approvals[approval.Id] = approval;
            Send("push", user.Email, $"Approve sign-in: {approval.ChallengeData}");
            return SnakeJson(new { AuthReqId = approval.RequestId, ExpiresIn = 300, Interval = 5 });
        });

        app.MapGet("/userinfo", (HttpRequest request) =>
        {
            if (BearerUser(request) is not { } user) return Error(401, "invalid_token");
            // email_verified is fixed at false here, whereas in OpenID Connect it tells whether
            // the address has been confirmed.
            var claims = new JsonObject
            {
                ["sub"] = user.Id, ["email"] = user.Email, ["email_verified"] = false, ["name"] = user.DisplayName,
                ["preferred_username"] = user.Username, ["phone_number"] = user.PhoneNumber,
                ["updated_at"] = new DateTimeOffset(user.UpdatedAt).ToUnixTimeSeconds(),
            };
            foreach (var (name, value) in user.Metadata ?? new JsonObject()) claims[name] = value?.DeepClone();
            return Json(claims);
        });
        app.MapPost("/signup", async (HttpRequest request) =>
        {
            var p = await ReadParamsAsync(request);
            if (Str(p, "email") is not { } email || Str(p, "password") is not { } password) return Error(400, "invalid_signup", "email and password are required");
            if (FindUser(email) != null) return Error(400, "user_exists", "The user already exists.");
            var user = AddUser(new User { Email = email, Password = password, Username = Str(p, "username"), DisplayName = Str(p, "name"), PhoneNumber = Str(p, "phone_number"), Metadata = p["user_metadata"]?.DeepClone() as JsonObject });
            return SnakeJson(new { user.Id, user.Email, EmailVerified = false, user.Username });
        });
        app.MapPost("/change-password", async (HttpRequest request) =>
        {
            var p = await ReadParamsAsync(request);
            if (FindUser(Str(p, "email")) is not { } user) return Error(404, "not_found", "unknown user");
            var ticket = NewSecret();
            _grants[ticket] = new Grant { Kind = "password-reset", UserId = user.Id, ClientId = Str(p, "client_id") };
            Send("email", user.Email, $"Reset your password: {Issuer(request)}reset-password?ticket={ticket}");
            return Results.Text($"We've just sent you an email to reset your password, {user.Email}.");
        });
        app.MapPost("/passwordless/start", async (HttpRequest request) =>
        {
            var p = await ReadParamsAsync(request);
            if (AuthenticateClient(p, request, false) is { } error) return error;
            var sms = Str(p, "connection") == "sms";
            if (Str(p, sms ? "phone_number" : "email") is not { } to) return Error(400, "bad.request", "email or phone_number is required");
            var user = FindUser(to) ?? AddUser(sms ? new User { Email = string.Empty, PhoneNumber = to } : new User { Email = to });
            var code = NewCode();
            _grants[(sms ? "sms:" : "email:") + to] = new Grant { Kind = "passwordless", ClientId = Str(p, "client_id"), UserId = user.Id, Code = code };
            Send(sms ? "sms" : "email", to, Str(p, "send") == "link" ? $"Sign in: {Issuer(request)}passwordless/verify?code={code}" : $"Your code is {code}");
            return sms ? SnakeJson(new { user.Id, PhoneNumber = to, PhoneVerified = false }) : SnakeJson(new { user.Id, user.Email, EmailVerified = false });
        });

        app.MapPost("/mfa/associate", async (HttpRequest request) =>
        {
            var p = await ReadParamsAsync(request);
            if (BearerUser(request) is not { } user) return Error(401, "invalid_token");
            var types = p["authenticator_types"]?.AsArray().Select(t => t?.ToString()).ToList() ?? new List<string?>();
            var first = !_authenticators.Values.Any(a => a.UserId == user.Id);
            if (first) user.RecoveryCodes.Add(NewCode() + NewCode());
            var recovery = first ? user.RecoveryCodes.ToArray() : null;
            if (types.Contains("otp"))
            {
                var factor = new Factor { Type = "otp", Name = "Authenticator app", Active = true, UserId = user.Id, Secret = RandomNumberGenerator.GetBytes(20) };
                _authenticators[factor.Id] = factor;
                var secret = Base32(factor.Secret);
                return SnakeJson(new { AuthenticatorType = "otp", Secret = secret, BarcodeUri = $"otpauth://totp/Origin:{user.Email}?secret={secret}&issuer=Origin", RecoveryCodes = recovery });
            }

            if (!types.Contains("oob") || Str(p, "phone_number") is not { } phone) return Error(400, "invalid_request", "authenticator_types must hold otp, or oob with a phone_number");
            var sms = new Factor { Type = "oob", OobChannel = "sms", Name = phone, Active = true, UserId = user.Id };
            _authenticators[sms.Id] = sms;
            return SnakeJson(new { AuthenticatorType = "oob", OobChannel = "sms", OobCode = SendOobCode(sms, phone), BindingMethod = "prompt", RecoveryCodes = recovery });
        });
        app.MapGet("/mfa/authenticators", (HttpRequest request) => BearerUser(request) is { } user
            ? SnakeJson(_authenticators.Values.Where(a => a.UserId == user.Id))
            : Error(401, "invalid_token"));
        app.MapDelete("/mfa/authenticators/{id}", (string id, HttpRequest request) =>
        {
            if (BearerUser(request) is not { } user) return Error(401, "invalid_token");
            return _authenticators.TryGetValue(id, out var factor) && factor.UserId == user.Id && _authenticators.TryRemove(id, out _)
                ? Results.NoContent() : Error(404, "not_found");
        });
        app.MapPost("/mfa/challenge", async (HttpRequest request) =>
        {
            var p = await ReadParamsAsync(request);
            if (AuthenticateClient(p, request, false) is { } error) return error;
            if (FindToken(Str(p, "mfa_token"), "access")?.UserId is not { } userId) return Error(401, "invalid_grant", "unknown mfa_token");
            var factors = _authenticators.Values.Where(a => a.UserId == userId && (Str(p, "authenticator_id") is not { } id || a.Id == id)).ToList();
            if (Str(p, "challenge_type") == "otp" && factors.Any(a => a.Type == "otp")) return SnakeJson(new { ChallengeType = "otp" });
            return factors.FirstOrDefault(a => a.Type == "oob") is { } oob
                ? SnakeJson(new { ChallengeType = "oob", OobCode = SendOobCode(oob, oob.Name), BindingMethod = "prompt" })
                : Error(400, "unsupported_challenge_type");
        });

        MapOriginSignIn(app);
    }

    private string SendOobCode(Factor factor, string phone)
    {
        var oobCode = NewSecret();
        var code = NewCode();
        _grants[oobCode] = new Grant { Kind = "oob", UserId = factor.UserId, Code = code, ExpiresAt = DateTime.UtcNow.AddMinutes(5) };
        Send("sms", phone, $"Your verification code is {code}");
        return oobCode;
    }

    private void MapOriginSignIn(WebApplication app)
    {
        app.MapPost("/v1/auth/login", async (HttpRequest request) =>
        {
            var p = await ReadParamsAsync(request);
            var user = FindUser(Str(p, "email"));
            if (user?.Password == null || user.Password != Str(p, "password")) return Error(401, "invalid_credentials", "wrong email or password");
            if (_mfaDevices.Values.Any(d => d.UserId == user.Id && d.Active))
            {
                var challengeId = NewId("chl");
                _grants[challengeId] = new Grant { Kind = "challenge", UserId = user.Id, ClientId = Str(p, "client_id") ?? "origin", ExpiresAt = DateTime.UtcNow.AddMinutes(5) };
                return SnakeJson(new { MfaRequired = true, ChallengeId = challengeId });
            }

            return SnakeJson(Issue(request, Str(p, "client_id") ?? "origin", user, null));
        });
        app.MapGet("/v1/auth/me", (HttpRequest request) => BearerUser(request) is { } user
            ? SnakeJson(new { user.Id, user.Email, Name = user.DisplayName, user.PhoneNumber, user.TenantId })
            : Error(401, "invalid_token"));

        app.MapPost("/v1/auth/passwordless/start", async (HttpRequest request) =>
        {
            var p = await ReadParamsAsync(request);
            var channel = Str(p, "email") != null ? "email" : "sms";
            if (Str(p, channel == "email" ? "email" : "phone_number") is not { } to) return Error(400, "invalid_request", "email or phone_number is required");
            var flowToken = NewSecret();
            var grant = new Grant { Kind = "flow", ClientId = Str(p, "client_id") ?? "origin", Code = NewCode(), Params = new JsonObject { ["to"] = to } };
            _grants[flowToken] = grant;
            Send(channel, to, $"Your sign-in code is {grant.Code}");
            return SnakeJson(new { FlowToken = flowToken, Channel = channel, grant.ExpiresAt });
        });
        app.MapPost("/v1/auth/passwordless/verify", async (HttpRequest request) =>
        {
            var p = await ReadParamsAsync(request);
            if (Str(p, "flow_token") is not { } flowToken || !_grants.TryGetValue(flowToken, out var flow) || flow.Kind != "flow") return Error(404, "not_found", "unknown flow");
            if (flow.Expired || flow.Status != "pending") return Error(400, "invalid_flow", "the flow is " + (flow.Expired ? "expired" : flow.Status));
            if (flow.Code != Str(p, "code")) return SnakeJson(new { Verified = false });
            flow.Status = "verified";
            var to = Str(flow.Params, "to")!;
            var user = FindUser(to) ?? AddUser(to.Contains('@') ? new User { Email = to } : new User { Email = string.Empty, PhoneNumber = to });
            var tokens = Issue(request, flow.ClientId!, user, null);
            return SnakeJson(new { Verified = true, tokens.AccessToken, tokens.RefreshToken, tokens.ExpiresIn });
        });
        app.MapGet("/v1/auth/passwordless/{flowToken}/status", (string flowToken) =>
            _grants.TryGetValue(flowToken, out var flow) && flow.Kind == "flow"
                ? SnakeJson(new { FlowToken = flowToken, Status = flow.Status == "pending" && flow.Expired ? "expired" : flow.Status, flow.ExpiresAt })
                : Error(404, "not_found", "unknown flow"));

        app.MapGet("/v1/auth/mfa/approvals/pending", () => Json(_approvals.Values.Where(a => a.ApprovalStatus == "Pending").OrderBy(a => a.CreatedOnUtc)));
        foreach (var decision in new[] { "Approved", "Denied" })
        {
            app.MapPost($"/v1/auth/mfa/approvals/{{requestId}}/{(decision == "Approved" ? "approve" : "deny")}", (string requestId) =>
            {
                if (FindApproval(requestId) is not { } approval) return Error(404, "not_found", "unknown request");
                if (approval.ApprovalStatus != "Pending")
                    return Json(new { Success = false, approval.RequestId, Status = approval.ApprovalStatus, Error = "The request is " + approval.ApprovalStatus.ToLowerInvariant() + "." });
                approval.State = approval.Decision = decision;
                approval.DecisionAtUtc = approval.LastModifiedOnUtc = DateTime.UtcNow;
                return Json(new { Success = true, approval.RequestId, Status = approval.ApprovalStatus, approval.DecisionAtUtc });
            });
        }

        app.MapPost("/v1/auth/mfa/approvals/{requestId}/read", (string requestId) =>
        {
            if (FindApproval(requestId) is not { } approval) return Error(404, "not_found", "unknown request");
            approval.ReadAtUtc = approval.LastModifiedOnUtc = DateTime.UtcNow;
            return Results.NoContent();
        });
        app.MapGet("/v1/auth/mfa/approvals/{requestId}/status", (string requestId) => FindApproval(requestId) is { } a
            ? Json(new { a.RequestId, Status = a.ApprovalStatus, a.Decision, a.DecisionAtUtc, a.ExpiresAtUtc, IsExpired = a.ApprovalStatus == "Expired", a.UserId, a.TenantId })
            : Error(404, "not_found", "unknown request"));
    }

    private async Task<IResult> TokenAsync(HttpRequest request, bool realm)
    {
        var p = await ReadParamsAsync(request);
        var grantType = Str(p, "grant_type");
        if (AuthenticateClient(p, request, grantType == "client_credentials") is { } error) return error;
        var clientId = Str(p, "client_id")!;
        var issuer = realm ? Issuer(request) + "realms/origin" : Issuer(request);
        var mfaUser = FindToken(Str(p, "mfa_token"), "access")?.UserId is { } mfaUserId ? _users.GetValueOrDefault(mfaUserId) : null;
        // The code_challenge is always checked as S256, whatever code_challenge_method was sent,
        // so a challenge made with the plain method of RFC 7636 fails here.
        object result = grantType switch
        {
            "authorization_code" => TakeGrant(Str(p, "code"), "code", clientId, g => Str(g.Params, "redirect_uri") == Str(p, "redirect_uri")) is not { } code
                ? Error(400, "invalid_grant", "unknown, used or expired code, or another redirect_uri")
                : Str(code.Params, "code_challenge") is { } challenge && challenge != Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(Str(p, "code_verifier") ?? "")))
                    ? Error(400, "invalid_grant", "code_verifier does not match the code_challenge")
                    : Issue(request, clientId, _users[code.UserId!], Str(code.Params, "scope"), Str(code.Params, "nonce"), issuer: issuer),
            "client_credentials" => Issue(request, clientId, null, Str(p, "scope"), issuer: issuer),
            "refresh_token" => FindToken(Str(p, "refresh_token"), "refresh") is { } old && old.ClientId == clientId && _users.TryGetValue(old.UserId!, out var owner)
                ? Rotate(old, () => Issue(request, clientId, owner, old.Scope, sessionId: old.SessionId, issuer: issuer))
                : Error(400, "invalid_grant", "unknown or revoked refresh token"),
            "password" => FindUser(Str(p, "username")) is { Password: { } password } user && password == Str(p, "password")
                ? Issue(request, clientId, user, Str(p, "scope"), issuer: issuer)
                : Error(400, "invalid_grant", "wrong username or password"),
            GrantPrefix + "passwordless-otp" => TakeGrant(Str(p, "realm") + ":" + Str(p, "username"), "passwordless", clientId, g => g.Code == Str(p, "otp")) is { } otp
                ? Issue(request, clientId, _users[otp.UserId!], Str(p, "scope"), issuer: issuer)
                : Error(400, "invalid_grant", "wrong or expired code"),
            "urn:ietf:params:oauth:grant-type:device_code" => Str(p, "device_code") is { } deviceCode && _grants.TryGetValue(deviceCode, out var device) && device.Kind == "device" && device.ClientId == clientId
                ? device.Expired ? Error(400, "expired_token")
                : device.Status != "approved" ? Error(400, "authorization_pending")
                : _grants.TryRemove(deviceCode, out _) ? Issue(request, clientId, _users[device.UserId!], Str(device.Params, "scope"), issuer: issuer) : Error(400, "invalid_grant")
                : Error(400, "invalid_grant", "unknown device code"),
            "urn:openid:params:grant-type:ciba" => FindApproval(Str(p, "auth_req_id")) is { } backchannel && backchannel.ClientId == clientId
                ? backchannel.ApprovalStatus switch
                {
                    "Pending" => Error(400, "authorization_pending"),
                    "Denied" => Error(400, "access_denied"),
                    "Expired" => Error(400, "expired_token"),
                    _ when backchannel.TokensIssued => Error(400, "invalid_grant", "the tokens were issued already"),
                    _ => Rotate(backchannel, () => Issue(request, clientId, _users[backchannel.UserId], backchannel.Scope, issuer: issuer)),
                }
                : Error(400, "invalid_grant", "unknown auth_req_id"),
            GrantPrefix + "mfa-otp" => mfaUser != null && _authenticators.Values.Any(a => a.UserId == mfaUser.Id && a.Type == "otp" && TotpMatches(a.Secret, Str(p, "otp")))
                ? Issue(request, clientId, mfaUser, Str(p, "scope"), issuer: issuer)
                : Error(403, "invalid_grant", "wrong one-time password or mfa_token"),
            GrantPrefix + "mfa-oob" => mfaUser != null && TakeGrant(Str(p, "oob_code"), "oob", null, g => g.UserId == mfaUser.Id && g.Code == Str(p, "binding_code")) != null
                ? Issue(request, clientId, mfaUser, Str(p, "scope"), issuer: issuer)
                : Error(403, "invalid_grant", "wrong binding code, oob_code or mfa_token"),
            GrantPrefix + "mfa-recovery-code" => mfaUser != null && mfaUser.RecoveryCodes.Remove(Str(p, "recovery_code") ?? "")
                ? Rotate(mfaUser, () => Issue(request, clientId, mfaUser, Str(p, "scope"), issuer: issuer) with { RecoveryCode = NewCode() + NewCode() })
                : Error(403, "invalid_grant", "wrong recovery code or mfa_token"),
            _ => Error(400, "unsupported_grant_type"),
        };
        return result as IResult ?? (realm ? Json(result) : SnakeJson(result));
    }

    /// <summary>Marks what a grant used up (an old refresh token, a backchannel request, a recovery code) and issues the new tokens.</summary>
    private static TokenSet Rotate(object used, Func<TokenSet> issue)
    {
        var tokens = issue();
        switch (used)
        {
            case Token token: token.Revoked = true; break;
            case Approval approval: approval.TokensIssued = true; break;
            case User user: user.RecoveryCodes.Add(tokens.RecoveryCode!); break;
        }

        return tokens;
    }

    private TokenSet Issue(HttpRequest request, string clientId, User? user, string? scope, string? nonce = null, string? sessionId = null, string? issuer = null)
    {
        issuer ??= Issuer(request);
        if (user != null && sessionId == null)
        {
            var session = new Session { UserId = user.Id, IpAddress = request.HttpContext.Connection.RemoteIpAddress?.ToString(), UserAgent = request.Headers.UserAgent };
            _sessions[session.Id] = session;
            sessionId = session.Id;
        }

        scope ??= user != null ? "openid profile email offline_access" : null;
        var now = DateTime.UtcNow;
        var access = new Token { ClientId = clientId, UserId = user?.Id, SessionId = sessionId, Scope = scope, Issuer = issuer, ExpiresAt = now.AddHours(1) };
        _tokens[access.Value] = access;
        Token? refresh = null;
        if (user != null)
        {
            refresh = new Token { TokenType = "refresh", ClientId = clientId, UserId = user.Id, SessionId = sessionId, Scope = scope, Issuer = issuer, ExpiresAt = now.AddDays(30) };
            _tokens[refresh.Value] = refresh;
        }

        var idToken = user != null && scope!.Split(' ').Contains("openid")
            ? SignJwt(new()
            {
                ["iss"] = issuer, ["sub"] = user.Id, ["aud"] = clientId, ["iat"] = new DateTimeOffset(now).ToUnixTimeSeconds(),
                ["exp"] = new DateTimeOffset(now.AddHours(1)).ToUnixTimeSeconds(), ["nonce"] = nonce, ["email"] = user.Email, ["name"] = user.DisplayName,
            })
            : null;
        return new TokenSet(access.Value, "Bearer", 3600, refresh?.Value, idToken, scope);
    }

    /// <summary>Null when the client is authenticated, or may go without; otherwise the error to answer.</summary>
    private IResult? AuthenticateClient(JsonObject p, HttpRequest request, bool confidential)
    {
        if (Str(p, "client_id") is not { } clientId) return Error(400, "invalid_request", "client_id is required");
        if (Str(p, "client_assertion") is { } assertion)
        {
            JsonNode? claims = null;
            try { claims = JsonNode.Parse(FromBase64Url(assertion.Split('.')[1])); }
            catch (Exception e) when (e is FormatException or JsonException or IndexOutOfRangeException) { }
            var fits = claims is JsonObject c && Str(c, "iss") == clientId && Str(c, "sub") == clientId && Str(c, "aud") == Issuer(request)
                && long.TryParse(Str(c, "exp"), out var exp) && exp > DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return fits ? null : Error(401, "invalid_client", "the client assertion was refused");
        }

        if (Str(p, "client_secret") is { } secret)
            return _clientSecrets.GetOrAdd(clientId, secret) == secret ? null : Error(401, "invalid_client", "wrong client secret");
        return confidential ? Error(401, "invalid_client", "client authentication is required") : null;
    }

    /// <summary>Removes and returns a live grant of the given kind that passes the check, or null.</summary>
    private Grant? TakeGrant(string? key, string kind, string? clientId, Func<Grant, bool> check)
        => key != null && _grants.TryGetValue(key, out var grant) && grant.Kind == kind && !grant.Expired
           && (clientId == null || grant.ClientId == clientId) && check(grant) && _grants.TryRemove(key, out _) ? grant : null;

    private Token? FindToken(string? value, string? type = null)
        => value != null && _tokens.TryGetValue(value, out var token) && !token.Revoked && token.ExpiresAt > DateTime.UtcNow
           && (token.SessionId == null || _sessions.ContainsKey(token.SessionId)) && (type == null || token.TokenType == type) ? token : null;

    private Token? BearerToken(HttpRequest request)
        => request.Headers.Authorization.ToString() is { } header && header.StartsWith("Bearer ") ? FindToken(header[7..], "access") : null;

    private User? BearerUser(HttpRequest request) => BearerToken(request)?.UserId is { } id ? _users.GetValueOrDefault(id) : null;

    /// <summary>A user by email, username or phone number.</summary>
    private User? FindUser(string? name)
        => name == null ? null : _users.Values.FirstOrDefault(u => string.Equals(u.Email, name, StringComparison.OrdinalIgnoreCase) || u.Username == name || u.PhoneNumber == name);

    private User AddUser(User user) => _users[user.Id] = user;

    private Approval? FindApproval(string? requestId) => _approvals.Values.FirstOrDefault(a => a.RequestId == requestId);
}
