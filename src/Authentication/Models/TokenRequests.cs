namespace Origin.Client.Authentication.Models
{
    using Newtonsoft.Json;

    /// <summary>Request for a token with the client credentials grant.</summary>
    public class ClientCredentialsTokenRequest : ClientAuthenticationRequestBase
    {
        public string? Audience { get; set; }

        public string? Scope { get; set; }
    }

    /// <summary>Request for a new access token with a refresh token.</summary>
    public class RefreshTokenRequest : ClientAuthenticationRequestBase
    {
        public string RefreshToken { get; set; } = string.Empty;

        public string? Scope { get; set; }
    }

    /// <summary>Request for a token with the user's username and password.</summary>
    public class ResourceOwnerTokenRequest : ClientAuthenticationRequestBase
    {
        public string Username { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

        public string? Scope { get; set; }

        public string? Audience { get; set; }
    }

    /// <summary>Request for a token with the code sent by a passwordless email.</summary>
    public class PasswordlessEmailTokenRequest : ClientAuthenticationRequestBase
    {
        public string Email { get; set; } = string.Empty;

        public string Code { get; set; } = string.Empty;

        public string? Scope { get; set; }

        public string? Audience { get; set; }
    }

    /// <summary>Request for a token with the code sent by a passwordless SMS.</summary>
    public class PasswordlessSmsTokenRequest : ClientAuthenticationRequestBase
    {
        public string PhoneNumber { get; set; } = string.Empty;

        public string Code { get; set; } = string.Empty;

        public string? Scope { get; set; }

        public string? Audience { get; set; }
    }

    /// <summary>Request for a token with the device code of a device authorization.</summary>
    public class DeviceCodeTokenRequest : ClientAuthenticationRequestBase
    {
        public string DeviceCode { get; set; } = string.Empty;
    }

    /// <summary>Request to revoke a refresh token.</summary>
    public class RevokeRefreshTokenRequest : ClientAuthenticationRequestBase
    {
        public string RefreshToken { get; set; } = string.Empty;
    }

    /// <summary>Tokens issued by the token endpoint.</summary>
    public class AccessTokenResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; } = string.Empty;

        [JsonProperty("refresh_token")]
        public string? RefreshToken { get; set; }

        /// <summary>
        /// When present, it has been checked by the client before the response is returned.
        /// </summary>
        [JsonProperty("id_token")]
        public string? IdToken { get; set; }

        [JsonProperty("token_type")]
        public string? TokenType { get; set; }

        /// <summary>Lifetime of the access token in seconds.</summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("scope")]
        public string? Scope { get; set; }
    }
}
