/*
 * Declares the asynchronous contract for an authentication service client. Tokens are issued
 * through one GetTokenAsync overload per request model. Alongside sit user info, signup, password
 * change, passwordless, device, pushed-authorization, backchannel and MFA operations, plus a group
 * of MFA approval calls. Every method returns a Task and takes an optional CancellationToken as
 * its last parameter. The interface extends IDisposable, so whoever holds an instance should
 * dispose it when done. No shared state or required call order is declared here beyond what the
 * request and response types carry.
 */
using Origin.Client.Authentication.Models;
using Origin.Client.Authentication.Models.Ciba;
using Origin.Client.Authentication.Models.Mfa;
using Origin.Client.Contracts;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Origin.Client.Authentication
{
    public interface IAuthenticationApiClient : IDisposable
    {
        /// <summary>
        /// Base address of the service; callers can read it but cannot set it through this
        /// interface.
        /// </summary>
        Uri BaseUri { get; }

        Task<string> ChangePasswordAsync(ChangePasswordRequest request, CancellationToken cancellationToken = default);

        Task<UserInfo> GetUserInfoAsync(string accessToken, CancellationToken cancellationToken = default);

        /// <summary>
        /// The GetTokenAsync overloads are told apart only by the static type of the request
        /// argument, since they cannot differ by return type alone; an untyped null literal matches
        /// several of them and fails to compile, so cast it or pass a typed variable.
        /// </summary>
        Task<AccessTokenResponse> GetTokenAsync(AuthorizationCodeTokenRequest request, CancellationToken cancellationToken = default);

        Task<AccessTokenResponse> GetTokenAsync(AuthorizationCodePkceTokenRequest request, CancellationToken cancellationToken = default);

        Task<AccessTokenResponse> GetTokenAsync(ClientCredentialsTokenRequest request, CancellationToken cancellationToken = default);
        
        Task<AccessTokenResponse> GetTokenAsync(RefreshTokenRequest request, CancellationToken cancellationToken = default);
        
        Task<AccessTokenResponse> GetTokenAsync(ResourceOwnerTokenRequest request, CancellationToken cancellationToken = default);

        Task<AccessTokenResponse> GetTokenAsync(PasswordlessEmailTokenRequest request, CancellationToken cancellationToken = default);

        Task<AccessTokenResponse> GetTokenAsync(PasswordlessSmsTokenRequest request, CancellationToken cancellationToken = default);
        
        Task<AccessTokenResponse> GetTokenAsync(DeviceCodeTokenRequest request, CancellationToken cancellationToken = default);

        Task RevokeRefreshTokenAsync(RevokeRefreshTokenRequest request, CancellationToken cancellationToken = default);

        Task<SignupUserResponse> SignupUserAsync(SignupUserRequest request, CancellationToken cancellationToken = default);
        Task<PasswordlessEmailResponse> StartPasswordlessEmailFlowAsync(PasswordlessEmailRequest request, CancellationToken cancellationToken = default);

        Task<PasswordlessSmsResponse> StartPasswordlessSmsFlowAsync(PasswordlessSmsRequest request, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns a DeviceCodeResponse; the DeviceCodeTokenRequest overload of GetTokenAsync is
        /// the token call declared for that request family.
        /// </summary>
        Task<DeviceCodeResponse> StartDeviceFlowAsync(DeviceCodeRequest request, CancellationToken cancellationToken = default);

        Task<PushedAuthorizationRequestResponse> PushedAuthorizationRequestAsync(PushedAuthorizationRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns an AuthorizationResponse rather than a token; a token for this flow comes from
        /// the GetTokenAsync overload below that takes a backchannel token request.
        /// </summary>
        Task<AuthorizationResponse> ClientInitiatedBackchannelAuthorization(ClientInitiatedBackchannelAuthorizationRequest request, CancellationToken cancellationToken = default);

        Task<AccessTokenResponse> GetTokenAsync(ClientInitiatedBackchannelAuthorizationTokenRequest request, CancellationToken cancellationToken = default);

        Task<MfaAuthenticatorResponse> AssociateMfaAuthenticatorAsync(MfaAuthenticatorRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes a raw access token string rather than a request model, as GetUserInfoAsync and
        /// GetCurrentUserAsync also do.
        /// </summary>
        Task<IList<Authenticator>> ListMfaAuthenticatorsAsync(string accessToken, CancellationToken cancellationToken = default);

        Task DeleteMfaAuthenticatorAsync(DeleteMfaAuthenticatorRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Unlike most GetTokenAsync overloads, the three MFA ones return their own response types
        /// instead of AccessTokenResponse, so the variable receiving the result must match the
        /// request type passed.
        /// </summary>
        Task<MfaOobTokenResponse> GetTokenAsync(MfaOobTokenRequest request, CancellationToken cancellationToken = default);

        Task<MfaOtpTokenResponse> GetTokenAsync(MfaOtpTokenRequest request, CancellationToken cancellationToken = default);

        Task<MfaRecoveryCodeResponse> GetTokenAsync(MfaRecoveryCodeRequest request, CancellationToken cancellationToken = default);

        Task<MfaChallengeResponse> MfaChallenge(MfaChallengeRequest request, CancellationToken cancellationToken = default);

        Task<LoginResponse> LoginAsync(LoginRequest request, CancellationToken cancellationToken = default);

        Task<UserProfile> GetCurrentUserAsync(string accessToken, CancellationToken cancellationToken = default);

        /// <summary>
        /// Convenience form taking credentials as separate strings; it and the two methods after it
        /// return the same AccessTokenResponse as the model-based overloads.
        /// </summary>
        Task<AccessTokenResponse> RefreshAccessTokenAsync(string clientId, string clientSecret, string refreshToken, CancellationToken cancellationToken = default);

        /// <summary>
        /// codeVerifier is optional and sits before cancellationToken, so a caller passing a token
        /// without a verifier must name it, e.g. cancellationToken: ct.
        /// </summary>
        Task<AccessTokenResponse> ExchangeAuthorizationCodeAsync(string clientId, string clientSecret, string code, string redirectUri, string? codeVerifier = null, CancellationToken cancellationToken = default);

        Task<AccessTokenResponse> ClientCredentialsAsync(string clientId, string clientSecret, CancellationToken cancellationToken = default);

        /// <summary>
        /// tokenTypeHint defaults to null; as with codeVerifier, pass the cancellation token by
        /// name when leaving the hint out.
        /// </summary>
        Task<TokenIntrospectionResult> IntrospectAsync(string token, string clientId, string clientSecret, string? tokenTypeHint = null, CancellationToken cancellationToken = default);

        Task<PasswordlessStartResponse> StartPasswordlessFlowAsync(PasswordlessStartRequest request, CancellationToken cancellationToken = default);

        Task<PasswordlessVerifyResponse> VerifyPasswordlessFlowAsync(PasswordlessVerifyRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes only the flowToken string, so the caller must keep that value for every status
        /// call.
        /// </summary>
        Task<PasswordlessStatusResponse> GetPasswordlessStatusAsync(string flowToken, CancellationToken cancellationToken = default);

        Task RevokeTokenAsync(string clientId, string clientSecret, string token, string? tokenTypeHint = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Nothing in the signature says whose approvals are listed; only the cancellation token is
        /// passed.
        /// </summary>
        Task<IList<MfaApprovalRequest>> GetPendingApprovalsAsync(CancellationToken cancellationToken = default);

        Task<MfaApprovalResponse> ApproveMfaRequestAsync(ApproveMfaRequest request, CancellationToken cancellationToken = default);

        Task<MfaApprovalResponse> DenyMfaRequestAsync(DenyMfaRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Like RevokeRefreshTokenAsync, DeleteMfaAuthenticatorAsync and RevokeTokenAsync, this
        /// returns a plain Task with no result, so only completion or a faulted task reports the
        /// outcome.
        /// </summary>
        Task MarkMfaRequestAsReadAsync(string requestId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Looks a request up by the requestId string alone, the same key MarkMfaRequestAsReadAsync
        /// takes.
        /// </summary>
        Task<MfaRequestStatusResponse> GetMfaRequestStatusAsync(string requestId, CancellationToken cancellationToken = default);
    }
}
