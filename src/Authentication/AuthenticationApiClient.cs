/*
 * Sends the OAuth 2.0 and OpenID Connect calls and the Origin sign-in calls to paths under
 * BaseUri, all through one IAuthenticationConnection. There are three routes to that connection.
 * Plain calls go straight to SendAsync with a request object or a field dictionary as the body.
 * OAuth endpoints go through PostFormAsync, which turns the client credentials from ClientFields
 * into a form. Token grants go through TokenAsync, which prepends grant_type, posts to oauth/token
 * and asserts any returned id_token before handing back the response. The connection and the
 * id_token validator are created once in the constructor and shared by every call.
 */
namespace Origin.Client.Authentication
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using Origin.Client.Authentication.Models;
    using Origin.Client.Authentication.Models.Ciba;
    using Origin.Client.Authentication.Models.Mfa;
    using Origin.Client.Authentication.Tokens;
    using Origin.Client.Contracts;
    using Origin.Client.Core.Http;

    /// <summary>
    /// Client for the authentication API at <see cref="BaseUri"/>: the OAuth 2.0 / OpenID Connect
    /// endpoints and the Origin sign-in calls. An id_token in a token response is validated against
    /// the issuer's JWKS before the response is returned.
    /// </summary>
    public class AuthenticationApiClient : IAuthenticationApiClient
    {
        /// <summary>
        /// Passed as the leeway of every id_token check in TokenAsync.
        /// </summary>
        private static readonly TimeSpan IdTokenLeeway = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Every request goes through this connection, and the id_token validator is built over it
        /// as well.
        /// </summary>
        private readonly IAuthenticationConnection _connection;
        /// <summary>
        /// Set only when the constructor creates the connection. It stays null for a caller's
        /// connection, so Dispose never disposes something it does not own.
        /// </summary>
        private readonly HttpClientAuthenticationConnection? _ownedConnection;
        private readonly IdTokenValidator _idTokenValidator;
        /// <summary>
        /// Makes a second Dispose a no-op.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Without a connection, one over a new HttpClient is made and disposed with this client.
        /// </summary>
        public AuthenticationApiClient(Uri baseUri, IAuthenticationConnection? connection = null)
        {
            BaseUri = baseUri ?? throw new ArgumentNullException(nameof(baseUri));
            // The assignment sits inside the ?? branch, so _ownedConnection gets the new instance
            // only when no connection was passed in.
            _connection = connection ?? (_ownedConnection = new HttpClientAuthenticationConnection());
            // The validator's document retriever is given the same connection, so it uses the same
            // transport as the API calls.
            _idTokenValidator = new IdTokenValidator(new OpenIdConnectDocumentRetriever(_connection));
        }

        /// <summary>
        /// Every path is combined with this URI's AbsoluteUri, and the same value serves as the
        /// expected id_token issuer.
        /// </summary>
        public Uri BaseUri { get; }

        /// <summary>The issuer of the id_tokens this client accepts: the base URI.</summary>
        private string Issuer => BaseUri.AbsoluteUri;

        /// <summary>
        /// Sends the request object as the body. With HttpClientAuthenticationConnection a string
        /// result is the unparsed response body.
        /// </summary>
        public Task<string> ChangePasswordAsync(ChangePasswordRequest request, CancellationToken cancellationToken = default)
            => SendAsync<string>(HttpMethod.Post, "change-password", request, null, cancellationToken);

        /// <summary>
        /// Adds no client credentials; the access token travels only in the Authorization header.
        /// </summary>
        public Task<UserInfo> GetUserInfoAsync(string accessToken, CancellationToken cancellationToken = default)
            => SendAsync<UserInfo>(HttpMethod.Get, "userinfo", null, Bearer(accessToken), cancellationToken);

        /// <summary>
        /// The shared credentials come from ClientFields. An empty Code or RedirectUri is dropped
        /// there rather than sent blank.
        /// </summary>
        public Task<AccessTokenResponse> GetTokenAsync(AuthorizationCodeTokenRequest request, CancellationToken cancellationToken = default)
            => TokenAsync<AccessTokenResponse>(request, "authorization_code", cancellationToken,
                ("code", request.Code), ("redirect_uri", request.RedirectUri));

        /// <summary>
        /// The same grant as above plus code_verifier, which is omitted when empty.
        /// </summary>
        public Task<AccessTokenResponse> GetTokenAsync(AuthorizationCodePkceTokenRequest request, CancellationToken cancellationToken = default)
            => TokenAsync<AccessTokenResponse>(request, "authorization_code", cancellationToken,
                ("code", request.Code), ("redirect_uri", request.RedirectUri), ("code_verifier", request.CodeVerifier));

        /// <summary>
        /// Audience and scope are optional, and null or empty values never reach the form.
        /// </summary>
        public Task<AccessTokenResponse> GetTokenAsync(ClientCredentialsTokenRequest request, CancellationToken cancellationToken = default)
            => TokenAsync<AccessTokenResponse>(request, "client_credentials", cancellationToken,
                ("audience", request.Audience), ("scope", request.Scope));

        public Task<AccessTokenResponse> GetTokenAsync(RefreshTokenRequest request, CancellationToken cancellationToken = default)
            => TokenAsync<AccessTokenResponse>(request, "refresh_token", cancellationToken,
                ("refresh_token", request.RefreshToken), ("scope", request.Scope));

        /// <summary>
        /// Audience is added last. It is sent only when set, like scope.
        /// </summary>
        public Task<AccessTokenResponse> GetTokenAsync(ResourceOwnerTokenRequest request, CancellationToken cancellationToken = default)
            => TokenAsync<AccessTokenResponse>(request, "password", cancellationToken,
                ("username", request.Username), ("password", request.Password), ("scope", request.Scope), ("audience", request.Audience));

        /// <summary>
        /// Email and SMS share one grant type and differ only in realm and in which request field
        /// becomes username. The code goes in as otp.
        /// </summary>
        public Task<AccessTokenResponse> GetTokenAsync(PasswordlessEmailTokenRequest request, CancellationToken cancellationToken = default)
            => TokenAsync<AccessTokenResponse>(request, PasswordlessGrant, cancellationToken,
                ("realm", "email"), ("username", request.Email), ("otp", request.Code), ("scope", request.Scope), ("audience", request.Audience));

        public Task<AccessTokenResponse> GetTokenAsync(PasswordlessSmsTokenRequest request, CancellationToken cancellationToken = default)
            => TokenAsync<AccessTokenResponse>(request, PasswordlessGrant, cancellationToken,
                ("realm", "sms"), ("username", request.PhoneNumber), ("otp", request.Code), ("scope", request.Scope), ("audience", request.Audience));

        /// <summary>
        /// The device_code comes from StartDeviceFlowAsync.
        /// </summary>
        public Task<AccessTokenResponse> GetTokenAsync(DeviceCodeTokenRequest request, CancellationToken cancellationToken = default)
            => TokenAsync<AccessTokenResponse>(request, "urn:ietf:params:oauth:grant-type:device_code", cancellationToken,
                ("device_code", request.DeviceCode));

        /// <summary>
        /// The result is read as object and dropped, so only success or an exception reaches the
        /// caller.
        /// </summary>
        public Task RevokeRefreshTokenAsync(RevokeRefreshTokenRequest request, CancellationToken cancellationToken = default)
            => PostFormAsync<object>("oauth/revoke", request, cancellationToken,
                ("token", request.RefreshToken), ("token_type_hint", "refresh_token"));

        public Task<SignupUserResponse> SignupUserAsync(SignupUserRequest request, CancellationToken cancellationToken = default)
            => SendAsync<SignupUserResponse>(HttpMethod.Post, "signup", request, null, cancellationToken);

        /// <summary>
        /// The body is a dictionary, so it carries client_id plus either the assertion or the
        /// secret. "send" is the name of the Type enum member in lower case.
        /// </summary>
        public Task<PasswordlessEmailResponse> StartPasswordlessEmailFlowAsync(PasswordlessEmailRequest request, CancellationToken cancellationToken = default)
            => SendAsync<PasswordlessEmailResponse>(HttpMethod.Post, "passwordless/start",
                ClientFields(request, ("connection", "email"), ("email", request.Email), ("send", request.Type.ToString().ToLowerInvariant())),
                null, cancellationToken);

        public Task<PasswordlessSmsResponse> StartPasswordlessSmsFlowAsync(PasswordlessSmsRequest request, CancellationToken cancellationToken = default)
            => SendAsync<PasswordlessSmsResponse>(HttpMethod.Post, "passwordless/start",
                ClientFields(request, ("connection", "sms"), ("phone_number", request.PhoneNumber)), null, cancellationToken);

        /// <summary>
        /// Form-posted with the client's credentials. The response supplies the device_code and
        /// interval for the device grant.
        /// </summary>
        public Task<DeviceCodeResponse> StartDeviceFlowAsync(DeviceCodeRequest request, CancellationToken cancellationToken = default)
            => PostFormAsync<DeviceCodeResponse>("oauth/device/code", request, cancellationToken,
                ("scope", request.Scope), ("audience", request.Audience));

        /// <summary>
        /// Any ResponseType other than Code or Token is sent as "id_token". A null ResponseMode, or
        /// any mode other than FormPost, yields null, and ClientFields then leaves response_mode
        /// out.
        /// </summary>
        public Task<PushedAuthorizationRequestResponse> PushedAuthorizationRequestAsync(PushedAuthorizationRequest request, CancellationToken cancellationToken = default)
            => PostFormAsync<PushedAuthorizationRequestResponse>("oauth/par", request, cancellationToken,
                ("response_type", request.ResponseType switch
                {
                    AuthorizationResponseType.Code => "code",
                    AuthorizationResponseType.Token => "token",
                    _ => "id_token",
                }),
                ("response_mode", request.ResponseMode == AuthorizationResponseMode.FormPost ? "form_post" : null),
                ("redirect_uri", request.RedirectUri), ("scope", request.Scope), ("state", request.State), ("nonce", request.Nonce));

        /// <summary>
        /// The returned auth_req_id is what the backchannel token request below sends.
        /// </summary>
        public Task<AuthorizationResponse> ClientInitiatedBackchannelAuthorization(ClientInitiatedBackchannelAuthorizationRequest request, CancellationToken cancellationToken = default)
            => PostFormAsync<AuthorizationResponse>("bc-authorize", request, cancellationToken,
                ("login_hint", request.LoginHint), ("binding_message", request.BindingMessage), ("scope", request.Scope), ("audience", request.Audience));

        /// <summary>
        /// Runs through TokenAsync, so an id_token in the response is validated like that of any
        /// other grant.
        /// </summary>
        public Task<AccessTokenResponse> GetTokenAsync(ClientInitiatedBackchannelAuthorizationTokenRequest request, CancellationToken cancellationToken = default)
            => TokenAsync<AccessTokenResponse>(request, "urn:openid:params:grant-type:ciba", cancellationToken,
                ("auth_req_id", request.AuthRequestId));

        public Task<MfaAuthenticatorResponse> AssociateMfaAuthenticatorAsync(MfaAuthenticatorRequest request, CancellationToken cancellationToken = default)
        {
            // Only phone_number is filtered here. The two lists are set directly afterwards, so
            // they are present even when null.
            var body = ClientFields(request, ("phone_number", request.PhoneNumber));
            body["authenticator_types"] = request.AuthenticatorTypes;
            body["oob_channels"] = request.OobChannels;
            // The MFA token is sent as the bearer header, not as a body field.
            return SendAsync<MfaAuthenticatorResponse>(HttpMethod.Post, "mfa/associate", body, Bearer(request.MfaToken), cancellationToken);
        }

        public Task<IList<Authenticator>> ListMfaAuthenticatorsAsync(string accessToken, CancellationToken cancellationToken = default)
            => SendAsync<IList<Authenticator>>(HttpMethod.Get, "mfa/authenticators", null, Bearer(accessToken), cancellationToken);

        /// <summary>
        /// The id is escaped, so an id containing '/' becomes %2F and stays a single path segment.
        /// </summary>
        public Task DeleteMfaAuthenticatorAsync(DeleteMfaAuthenticatorRequest request, CancellationToken cancellationToken = default)
            => SendAsync<object>(HttpMethod.Delete, "mfa/authenticators/" + Uri.EscapeDataString(request.AuthenticatorId), null,
                Bearer(request.AccessToken), cancellationToken);

        /// <summary>
        /// TokenAsync requires an AccessTokenResponse subtype, so these MFA responses also go
        /// through id_token validation. An empty binding_code is omitted.
        /// </summary>
        public Task<MfaOobTokenResponse> GetTokenAsync(MfaOobTokenRequest request, CancellationToken cancellationToken = default)
            => TokenAsync<MfaOobTokenResponse>(request, MfaGrantPrefix + "mfa-oob", cancellationToken,
                ("mfa_token", request.MfaToken), ("oob_code", request.OobCode), ("binding_code", request.BindingCode));

        /// <summary>
        /// The grant type comes out as "urn:origin:params:oauth:grant-type:mfa-otp".
        /// </summary>
        public Task<MfaOtpTokenResponse> GetTokenAsync(MfaOtpTokenRequest request, CancellationToken cancellationToken = default)
            => TokenAsync<MfaOtpTokenResponse>(request, MfaGrantPrefix + "mfa-otp", cancellationToken,
                ("mfa_token", request.MfaToken), ("otp", request.Otp));

        public Task<MfaRecoveryCodeResponse> GetTokenAsync(MfaRecoveryCodeRequest request, CancellationToken cancellationToken = default)
            => TokenAsync<MfaRecoveryCodeResponse>(request, MfaGrantPrefix + "mfa-recovery-code", cancellationToken,
                ("mfa_token", request.MfaToken), ("recovery_code", request.RecoveryCode));

        /// <summary>
        /// The body is a dictionary. challenge_type and authenticator_id are dropped when null or
        /// empty.
        /// </summary>
        public Task<MfaChallengeResponse> MfaChallenge(MfaChallengeRequest request, CancellationToken cancellationToken = default)
            => SendAsync<MfaChallengeResponse>(HttpMethod.Post, "mfa/challenge",
                ClientFields(request, ("mfa_token", request.MfaToken), ("challenge_type", request.ChallengeType), ("authenticator_id", request.AuthenticatorId)),
                null, cancellationToken);

        /// <summary>
        /// Sends the request object as JSON to the Origin login path. It is not a token grant, so
        /// no id_token check runs.
        /// </summary>
        public Task<LoginResponse> LoginAsync(LoginRequest request, CancellationToken cancellationToken = default)
            => SendAsync<LoginResponse>(HttpMethod.Post, "v1/auth/login", request, null, cancellationToken);

        public Task<UserProfile> GetCurrentUserAsync(string accessToken, CancellationToken cancellationToken = default)
            => SendAsync<UserProfile>(HttpMethod.Get, "v1/auth/me", null, Bearer(accessToken), cancellationToken);

        /// <summary>
        /// Scope is left unset, so the refresh request carries no scope field.
        /// </summary>
        public Task<AccessTokenResponse> RefreshAccessTokenAsync(string clientId, string clientSecret, string refreshToken, CancellationToken cancellationToken = default)
            => GetTokenAsync(new RefreshTokenRequest { ClientId = clientId, ClientSecret = clientSecret, RefreshToken = refreshToken }, cancellationToken);

        /// <summary>
        /// Only a null verifier selects the plain grant. An empty string takes the PKCE branch, but
        /// ClientFields then drops the empty code_verifier.
        /// </summary>
        public Task<AccessTokenResponse> ExchangeAuthorizationCodeAsync(string clientId, string clientSecret, string code, string redirectUri, string? codeVerifier = null, CancellationToken cancellationToken = default)
            => codeVerifier == null
                ? GetTokenAsync(new AuthorizationCodeTokenRequest { ClientId = clientId, ClientSecret = clientSecret, Code = code, RedirectUri = redirectUri }, cancellationToken)
                : GetTokenAsync(new AuthorizationCodePkceTokenRequest { ClientId = clientId, ClientSecret = clientSecret, Code = code, RedirectUri = redirectUri, CodeVerifier = codeVerifier }, cancellationToken);

        public Task<AccessTokenResponse> ClientCredentialsAsync(string clientId, string clientSecret, CancellationToken cancellationToken = default)
            => GetTokenAsync(new ClientCredentialsTokenRequest { ClientId = clientId, ClientSecret = clientSecret }, cancellationToken);

        /// <summary>
        /// The ClientCredentialsTokenRequest serves only to carry the credentials into
        /// ClientFields; no grant_type is sent. A null hint is omitted.
        /// </summary>
        public Task<TokenIntrospectionResult> IntrospectAsync(string token, string clientId, string clientSecret, string? tokenTypeHint = null, CancellationToken cancellationToken = default)
            => PostFormAsync<TokenIntrospectionResult>("oauth/introspect", new ClientCredentialsTokenRequest { ClientId = clientId, ClientSecret = clientSecret },
                cancellationToken, ("token", token), ("token_type_hint", tokenTypeHint));

        public Task<PasswordlessStartResponse> StartPasswordlessFlowAsync(PasswordlessStartRequest request, CancellationToken cancellationToken = default)
            => SendAsync<PasswordlessStartResponse>(HttpMethod.Post, "v1/auth/passwordless/start", request, null, cancellationToken);

        public Task<PasswordlessVerifyResponse> VerifyPasswordlessFlowAsync(PasswordlessVerifyRequest request, CancellationToken cancellationToken = default)
            => SendAsync<PasswordlessVerifyResponse>(HttpMethod.Post, "v1/auth/passwordless/verify", request, null, cancellationToken);

        /// <summary>
        /// The flow token is escaped into the path. No credentials or bearer header are added.
        /// </summary>
        public Task<PasswordlessStatusResponse> GetPasswordlessStatusAsync(string flowToken, CancellationToken cancellationToken = default)
            => SendAsync<PasswordlessStatusResponse>(HttpMethod.Get, $"v1/auth/passwordless/{Uri.EscapeDataString(flowToken)}/status", null, null, cancellationToken);

        /// <summary>
        /// Posts to the same endpoint as RevokeRefreshTokenAsync, with the caller choosing the
        /// hint.
        /// </summary>
        public Task RevokeTokenAsync(string clientId, string clientSecret, string token, string? tokenTypeHint = null, CancellationToken cancellationToken = default)
            => PostFormAsync<object>("oauth/revoke", new ClientCredentialsTokenRequest { ClientId = clientId, ClientSecret = clientSecret },
                cancellationToken, ("token", token), ("token_type_hint", tokenTypeHint));

        /// <summary>
        /// No Authorization header is added here, so the call carries only what the connection
        /// itself sends.
        /// </summary>
        public Task<IList<MfaApprovalRequest>> GetPendingApprovalsAsync(CancellationToken cancellationToken = default)
            => SendAsync<IList<MfaApprovalRequest>>(HttpMethod.Get, ApprovalsPath + "pending", null, null, cancellationToken);

        /// <summary>
        /// The id is escaped into the path, and the whole request object is also sent as the body.
        /// </summary>
        public Task<MfaApprovalResponse> ApproveMfaRequestAsync(ApproveMfaRequest request, CancellationToken cancellationToken = default)
            => SendAsync<MfaApprovalResponse>(HttpMethod.Post, ApprovalsPath + Uri.EscapeDataString(request.RequestId) + "/approve", request, null, cancellationToken);

        public Task<MfaApprovalResponse> DenyMfaRequestAsync(DenyMfaRequest request, CancellationToken cancellationToken = default)
            => SendAsync<MfaApprovalResponse>(HttpMethod.Post, ApprovalsPath + Uri.EscapeDataString(request.RequestId) + "/deny", request, null, cancellationToken);

        /// <summary>
        /// Sends no body; only success or an exception reaches the caller.
        /// </summary>
        public Task MarkMfaRequestAsReadAsync(string requestId, CancellationToken cancellationToken = default)
            => SendAsync<object>(HttpMethod.Post, ApprovalsPath + Uri.EscapeDataString(requestId) + "/read", null, null, cancellationToken);

        public Task<MfaRequestStatusResponse> GetMfaRequestStatusAsync(string requestId, CancellationToken cancellationToken = default)
            => SendAsync<MfaRequestStatusResponse>(HttpMethod.Get, ApprovalsPath + Uri.EscapeDataString(requestId) + "/status", null, null, cancellationToken);

        public void Dispose()
        {
            // A repeated call returns here and does not dispose the connection a second time.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            // Null when the caller supplied the connection, in which case the connection is left
            // open.
            _ownedConnection?.Dispose();
            GC.SuppressFinalize(this);
        }

        private const string PasswordlessGrant = "urn:origin:params:oauth:grant-type:passwordless-otp";
        /// <summary>
        /// Joined with the MFA grant suffixes in the GetTokenAsync overloads.
        /// </summary>
        private const string MfaGrantPrefix = "urn:origin:params:oauth:grant-type:";
        /// <summary>
        /// Ends in '/', so an escaped request id can be appended directly, e.g.
        /// "v1/auth/mfa/approvals/" + id + "/status".
        /// </summary>
        private const string ApprovalsPath = "v1/auth/mfa/approvals/";

        /// <summary>
        /// A null token yields the header value "Bearer ".
        /// </summary>
        private static Dictionary<string, string> Bearer(string accessToken)
            => new() { ["Authorization"] = "Bearer " + accessToken };

        /// <summary>
        /// The client's credentials followed by the given fields; fields without a value are left out.
        /// </summary>
        private Dictionary<string, object?> ClientFields(IClientAuthentication client, params (string Name, string? Value)[] fields)
        {
            // client_id is always present, even when it is empty.
            var result = new Dictionary<string, object?> { ["client_id"] = client.ClientId };
            // A signing key takes precedence over a secret: when both are set, only the client
            // assertion is sent.
            if (client.ClientAssertionSecurityKey != null)
            {
                result["client_assertion_type"] = "urn:ietf:params:oauth:client-assertion-type:jwt-bearer";
                // The assertion is a signed token built from the client id and Issuer, using the
                // request's own algorithm setting.
                result["client_assertion"] = new JwtTokenFactory(client.ClientAssertionSecurityKey, client.ClientAssertionSecurityKeyAlgorithm!)
                    .GenerateToken(client.ClientId, client.ClientId, Issuer);
            }
            else if (!string.IsNullOrEmpty(client.ClientSecret))
            {
                // An empty secret is left out, so a request with neither key nor secret sends only
                // client_id.
                result["client_secret"] = client.ClientSecret;
            }

            // Later fields with the same name overwrite earlier ones, so a field named client_id
            // would replace the credential entry.
            foreach (var (name, value) in fields.Where(f => !string.IsNullOrEmpty(f.Value)))
            {
                result[name] = value;
            }

            return result;
        }

        private Task<T> PostFormAsync<T>(string path, IClientAuthentication client, CancellationToken cancellationToken, params (string Name, string? Value)[] fields)
        {
            // Each dictionary value is cast to string for the form encoding.
            var form = new FormUrlEncodedContent(ClientFields(client, fields).Select(f => new KeyValuePair<string, string>(f.Key, (string)f.Value!)));
            return SendAsync<T>(HttpMethod.Post, path, form, null, cancellationToken);
        }

        private async Task<T> TokenAsync<T>(IClientAuthentication client, string grantType, CancellationToken cancellationToken, params (string Name, string? Value)[] fields)
            where T : AccessTokenResponse
        {
            // grant_type comes first in the field list.
            var response = await PostFormAsync<T>("oauth/token", client, cancellationToken, fields.Prepend(("grant_type", grantType)).ToArray())
                .ConfigureAwait(false);
            var idToken = response.IdToken;
            // When the response has no id_token, as for a grant without the openid scope, nothing
            // is validated.
            if (!string.IsNullOrEmpty(idToken))
            {
                // The token must use RS256, come from the base URI as issuer and name the client
                // id as audience. The two trailing nulls leave the other requirements unset.
                var requirements = new IdTokenRequirements(JwtSignatureAlgorithm.RS256, Issuer, client.ClientId, IdTokenLeeway, null, null);
                // If Assert throws, the response is never returned, so a caller only sees tokens
                // that passed.
                await _idTokenValidator.Assert(requirements, idToken, client.ClientSecret).ConfigureAwait(false);
            }

            return response;
        }

        private async Task<T> SendAsync<T>(HttpMethod method, string path, object? body, IDictionary<string, string>? headers, CancellationToken cancellationToken)
        {
            // Relative paths without a leading slash are combined with the base URI's AbsoluteUri.
            var uri = new Uri(Utils.CombineUriParts(BaseUri.AbsoluteUri, path));
            // The null-forgiving operator does not stop a null result.
            // HttpClientAuthenticationConnection returns null for a blank body, and that null
            // reaches the caller.
            return (await _connection.SendAsync<T>(method, uri, body, headers, cancellationToken).ConfigureAwait(false))!;
        }
    }
}
