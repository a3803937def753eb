using Origin.Client.Authentication.Models;
using Origin.Client.Contracts;

namespace Origin.Client.Authentication;

/// <summary>
/// Client for Origin user authentication operations.
/// </summary>
public class AuthClient
{
    /// <summary>
    /// Every call delegates to this inner client. This class only adds argument checks where shown
    /// and fixes the logout token hint.
    /// </summary>
    private readonly AuthenticationApiClient _inner;

    /// <summary>
    /// Initializes a new instance of the <see cref="AuthClient"/> class.
    /// </summary>
    public AuthClient(AuthenticationApiClient inner)
    {
        _inner = inner ?? throw new ArgumentNullException(nameof(inner));
    }

    /// <summary>
    /// Authenticates a user.
    /// </summary>
    public Task<LoginResponse> LoginAsync(LoginRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        return _inner.LoginAsync(request, cancellationToken);
    }

    /// <summary>
    /// Gets the current signed-in user's profile from a valid access token.
    /// </summary>
    public Task<UserProfile> GetCurrentUserAsync(string accessToken,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(accessToken);
        return _inner.GetCurrentUserAsync(accessToken, cancellationToken);
    }

    /// <summary>
    /// Refreshes an access token using a refresh token.
    /// </summary>
    public Task<AccessTokenResponse> RefreshAsync(string clientId, string? clientSecret,
        string refreshToken, CancellationToken cancellationToken = default)
    {
        // Only the refresh token is checked here. clientId is passed through even if null, and
        // clientSecret may be null for public clients.
        ArgumentNullException.ThrowIfNull(refreshToken);
        return _inner.RefreshAccessTokenAsync(clientId, clientSecret, refreshToken,
            cancellationToken);
    }

    /// <summary>
    /// Revokes a refresh token (user logout).
    /// </summary>
    public Task LogoutAsync(string clientId, string? clientSecret, string refreshToken,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(refreshToken);
        // Always revokes with the refresh_token hint, so this method is not meant for revoking
        // access tokens.
        return _inner.RevokeTokenAsync(clientId, clientSecret, refreshToken,
            tokenTypeHint: "refresh_token", cancellationToken);
    }

    /// <summary>
    /// Registers a new user.
    /// </summary>
    public Task<SignupUserResponse> RegisterAsync(SignupUserRequest request,
        CancellationToken cancellationToken = default)
        => _inner.SignupUserAsync(request, cancellationToken);

    /// <summary>
    /// Changes a user's password.
    /// </summary>
    public Task<string?> ChangePasswordAsync(ChangePasswordRequest request,
        CancellationToken cancellationToken = default)
        => _inner.ChangePasswordAsync(request, cancellationToken);

    /// <summary>
    /// Starts a passwordless login flow.
    /// </summary>
    public Task<PasswordlessStartResponse> StartPasswordlessAsync(PasswordlessStartRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        return _inner.StartPasswordlessFlowAsync(request, cancellationToken);
    }

    /// <summary>
    /// Verifies the code sent to the user as part of a passwordless login flow.
    /// </summary>
    public Task<PasswordlessVerifyResponse> VerifyPasswordlessAsync(PasswordlessVerifyRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        return _inner.VerifyPasswordlessFlowAsync(request, cancellationToken);
    }

    /// <summary>
    /// Gets the status of a passwordless login flow.
    /// </summary>
    public Task<PasswordlessStatusResponse> GetPasswordlessStatusAsync(string flowToken,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(flowToken);
        return _inner.GetPasswordlessStatusAsync(flowToken, cancellationToken);
    }
}
