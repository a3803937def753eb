/*
 * Holds the JSON shapes of the Origin sign-in calls, each member mapped to a snake_case name by
 * JsonProperty. A password login answers either with tokens or with MfaRequired and a ChallengeId.
 * The passwordless calls form a chain: the FlowToken from the start response is sent back in
 * PasswordlessVerifyRequest and is echoed by PasswordlessStatusResponse. UserProfile is the shape
 * of the signed-in user's own record.
 */
namespace Origin.Client.Authentication.Models
{
    using System;
    using Newtonsoft.Json;

    /// <summary>Request to sign a user in with email and password.</summary>
    public class LoginRequest
    {
        [JsonProperty("email")]
        public string Email { get; set; } = string.Empty;

        [JsonProperty("password")]
        public string Password { get; set; } = string.Empty;

        /// <summary>
        /// Nullable, so a login can be sent without naming a client.
        /// </summary>
        [JsonProperty("client_id")]
        public string? ClientId { get; set; }
    }

    /// <summary>
    /// Tokens of a sign-in, or, when <see cref="MfaRequired"/> is set, the MFA challenge to verify
    /// instead.
    /// </summary>
    public class LoginResponse
    {
        [JsonProperty("access_token")]
        public string? AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string? RefreshToken { get; set; }

        [JsonProperty("token_type")]
        public string? TokenType { get; set; }

        /// <summary>
        /// In seconds; it reads 0 when the body leaves it out, as a body that only sets MfaRequired
        /// would.
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("mfa_required")]
        public bool MfaRequired { get; set; }

        [JsonProperty("challenge_id")]
        public string? ChallengeId { get; set; }
    }

    /// <summary>The signed-in user's profile.</summary>
    public class UserProfile
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("email")]
        public string Email { get; set; } = string.Empty;

        [JsonProperty("name")]
        public string? Name { get; set; }

        [JsonProperty("phone_number")]
        public string? PhoneNumber { get; set; }

        [JsonProperty("tenant_id")]
        public string? TenantId { get; set; }
    }

    /// <summary>Request to start a passwordless sign-in by email or by SMS.</summary>
    public class PasswordlessStartRequest
    {
        /// <summary>
        /// Set this or PhoneNumber to choose the email or the SMS channel; nothing in this type
        /// enforces that exactly one is set.
        /// </summary>
        [JsonProperty("email")]
        public string? Email { get; set; }

        [JsonProperty("phone_number")]
        public string? PhoneNumber { get; set; }

        [JsonProperty("client_id")]
        public string? ClientId { get; set; }
    }

    public class PasswordlessStartResponse
    {
        /// <summary>Identifies the flow in the verify and status calls.</summary>
        [JsonProperty("flow_token")]
        public string FlowToken { get; set; } = string.Empty;

        [JsonProperty("channel")]
        public string Channel { get; set; } = string.Empty;

        /// <summary>
        /// A missing expires_at leaves DateTime's default value, not null.
        /// </summary>
        [JsonProperty("expires_at")]
        public DateTime ExpiresAt { get; set; }
    }

    public class PasswordlessVerifyRequest
    {
        [JsonProperty("flow_token")]
        public string FlowToken { get; set; } = string.Empty;

        [JsonProperty("code")]
        public string Code { get; set; } = string.Empty;
    }

    public class PasswordlessVerifyResponse
    {
        /// <summary>
        /// Check this first; the token members are nullable, and ExpiresIn reads 0 when the body
        /// leaves it out.
        /// </summary>
        [JsonProperty("verified")]
        public bool Verified { get; set; }

        [JsonProperty("access_token")]
        public string? AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string? RefreshToken { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
    }

    public class PasswordlessStatusResponse
    {
        [JsonProperty("flow_token")]
        public string FlowToken { get; set; } = string.Empty;

        /// <summary>"pending", "verified" or "expired".</summary>
        [JsonProperty("status")]
        public string Status { get; set; } = string.Empty;

        [JsonProperty("expires_at")]
        public DateTime ExpiresAt { get; set; }
    }
}
