namespace Origin.Client.Authentication
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using Origin.Client.Authentication.Models;

    /// <summary>
    /// Manages OAuth2 access and refresh tokens, providing automatic refresh capabilities.
    /// Thread-safe and suitable for concurrent API operations.
    /// </summary>
    public class TokenManager : IDisposable
    {
        private readonly AuthenticationApiClient _authClient;
        private readonly string _clientId;
        private readonly string? _clientSecret;
        /// <summary>
        /// Only one refresh can run at a time. SemaphoreSlim is used because the lock is held
        /// across an await, which a lock statement cannot do.
        /// </summary>
        private readonly SemaphoreSlim _refreshLock;

        private string? _accessToken;
        private bool _disposed;
        /// <summary>
        /// The default value is DateTimeOffset.MinValue. Until tokens are set, the validity check
        /// fails and a refresh is attempted.
        /// </summary>
        private DateTimeOffset _expiresAt;
        private string? _refreshToken;

        /// <summary>Initializes the instance.</summary>
        /// <param name="authClient">The authentication API client</param>
        /// <param name="clientId">The client identifier</param>
        /// <param name="clientSecret">Optional client secret</param>
        public TokenManager(
            AuthenticationApiClient authClient,
            string clientId,
            string? clientSecret = null)
        {
            _clientSecret = clientSecret;
            _authClient = authClient ?? throw new ArgumentNullException(nameof(authClient));
            _clientId = clientId ?? throw new ArgumentNullException(nameof(clientId));
            _refreshLock = new SemaphoreSlim(1, 1);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Dispose can be called more than once. Later calls do nothing, so the semaphore is
            // disposed only once.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _refreshLock.Dispose();
        }

        /// <summary>
        /// Gets the current access token, refreshing if necessary.
        /// Will automatically refresh the token if it's expired or about to expire (within 1 minute).
        /// </summary>
        /// <param name="cancellationToken">Optional cancellation token</param>
        /// <returns>A valid access token</returns>
        /// <exception cref="InvalidOperationException">Thrown when no access token is available</exception>
        public async Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default)
        {
            // If we have a valid token, return it
            if (!string.IsNullOrEmpty(_accessToken) && DateTimeOffset.UtcNow < _expiresAt.AddMinutes(-1))
            {
                // The token is treated as stale one minute before it expires. A token expiring at
                // 10:00:00 is refreshed from 09:59:00 on, so it cannot lapse during a request.
                return _accessToken;
            }

            // Need to refresh the token
            await this.RefreshAsync(cancellationToken).ConfigureAwait(false);

            // A failed refresh leaves the held token, which is returned only while it has not
            // expired. This line throws when no access token is held at all, or it has expired.
            return _accessToken != null && DateTimeOffset.UtcNow < _expiresAt
                ? _accessToken
                : throw new InvalidOperationException("Failed to obtain access token");
        }

        /// <summary>
        /// Manually sets the access and refresh tokens (useful for initial setup or when obtaining tokens externally)
        /// </summary>
        /// <param name="response">The token response holding the access token, refresh token and lifetime</param>
        public void SetTokens(AccessTokenResponse response)
        {
            _accessToken = response.AccessToken;
            _refreshToken = response.RefreshToken;
            // ExpiresIn is in seconds. A value of 3600 gives now + 1 hour. Zero or a negative
            // value also falls back to 1 hour.
            _expiresAt = response.ExpiresIn > 0 ? DateTimeOffset.UtcNow.AddSeconds(response.ExpiresIn) : DateTimeOffset.UtcNow.AddHours(1);
        }

        /// <summary>
        /// Manually refreshes the access token using the refresh token
        /// </summary>
        /// <param name="cancellationToken">Optional cancellation token</param>
        /// <returns>True if refresh succeeded, false otherwise</returns>
        public async Task<bool> RefreshAsync(CancellationToken cancellationToken = default)
        {
            // Without a refresh token the method returns false at once and never takes the lock.
            if (string.IsNullOrEmpty(_refreshToken))
            {
                return false;
            }

            // WaitAsync sits outside the try. A cancellation here throws instead of returning
            // false, and Release is never called for a lock that was not acquired.
            var tokenToRefresh = _accessToken;
            await _refreshLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            // Any exception from GetTokenAsync, including cancellation, is caught below and
            // reported as false. In that case the stored tokens are left unchanged.
            try
            {
                // Double-check if another thread already refreshed while this one waited; the token
                // held before is refreshed even when its expiry is far, as the server may reject it.
                if (!string.IsNullOrEmpty(_accessToken) && _accessToken != tokenToRefresh && DateTimeOffset.UtcNow < _expiresAt.AddMinutes(-1))
                {
                    return true;
                }

                var request = new RefreshTokenRequest
                {
                    ClientId = _clientId,
                    ClientSecret = _clientSecret,
                    RefreshToken = _refreshToken
                };

                var response = await _authClient.GetTokenAsync(request, cancellationToken)
                    .ConfigureAwait(false);

                _accessToken = response.AccessToken;

                // Update refresh token if a new one was provided
                if (!string.IsNullOrEmpty(response.RefreshToken))
                {
                    _refreshToken = response.RefreshToken;
                }

                _expiresAt = response.ExpiresIn > 0 ? DateTimeOffset.UtcNow.AddSeconds(response.ExpiresIn) : DateTimeOffset.UtcNow.AddHours(1);

                return true;
            }
            catch (Exception)
            {
                // Refresh failed - tokens may be invalid
                return false;
            }
            finally
            {
                // Release runs on every path once the lock is held, including early returns and
                // caught exceptions.
                _refreshLock.Release();
            }
        }

        /// <summary>
        /// Executes an async request function with automatic token refresh on 401 responses
        /// </summary>
        /// <typeparam name="T">The return type</typeparam>
        /// <param name="requestFunc">The async function that performs the API request</param>
        /// <param name="cancellationToken">Optional cancellation token</param>
        /// <returns>The result from the request function</returns>
        public async Task<T> SendWithAutoRefreshAsync<T>(Func<string, Task<T>> requestFunc, CancellationToken cancellationToken = default)
        {
            // Get current token
            var token = await this.GetAccessTokenAsync(cancellationToken).ConfigureAwait(false);

            // Only a 401 triggers a refresh, and only one retry is made. A failure of the retry
            // propagates to the caller unchanged.
            try
            {
                // Try the request with current token
                return await requestFunc(token).ConfigureAwait(false);
            }
            catch (Core.Exceptions.ErrorApiException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
            {
                // 401 Unauthorized - our token was rejected
                // Try to refresh and retry once
                var refreshed = await this.RefreshAsync(cancellationToken).ConfigureAwait(false);

                // throw; rethrows the original 401 exception with its stack trace intact.
                if (!refreshed)
                {
                    // Refresh failed, rethrow original exception
                    throw;
                }

                // Get the new token
                var newToken = await this.GetAccessTokenAsync(cancellationToken).ConfigureAwait(false);

                // Retry the request with new token
                return await requestFunc(newToken).ConfigureAwait(false);
            }
        }
    }
}
