/*
 * Shapes the data of multi-factor sign-in. Most request types extend
 * ClientAuthenticationRequestBase and carry the mfa_token together with the factor being added or
 * proved. The response types read snake_case JSON through JsonProperty. A user enrols with
 * MfaAuthenticatorRequest, can ask for a challenge with MfaChallengeRequest, and then redeems the
 * mfa_token with an OTP, an out-of-band code or a recovery code. Each of those three token
 * requests has its own response subclass of AccessTokenResponse, and only the recovery-code one
 * adds a member. Authenticator describes an enrolled factor, and DeleteMfaAuthenticatorRequest
 * removes one using an access token instead of an mfa_token.
 */
namespace Origin.Client.Authentication.Models.Mfa
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>Request to associate a new authenticator with the user of the MFA token.</summary>
    public class MfaAuthenticatorRequest : ClientAuthenticationRequestBase
    {
        /// <summary>
        /// Empty by default, so it must be filled with the mfa_token from the sign-in that asked
        /// for a second factor.
        /// </summary>
        public string MfaToken { get; set; } = string.Empty;

        /// <summary>"otp" or "oob".</summary>
        public IList<string> AuthenticatorTypes { get; set; } = new List<string>();

        /// <summary>For "oob": "sms".</summary>
        public IList<string>? OobChannels { get; set; }

        /// <summary>
        /// Meant for the "sms" out-of-band channel; it stays null for "otp".
        /// </summary>
        public string? PhoneNumber { get; set; }
    }

    public class MfaAuthenticatorResponse
    {
        [JsonProperty("authenticator_type")]
        public string AuthenticatorType { get; set; } = string.Empty;

        [JsonProperty("oob_channel")]
        public string? OobChannel { get; set; }

        /// <summary>
        /// Pass this back as MfaOobTokenRequest.OobCode, together with the code the user received,
        /// to get tokens.
        /// </summary>
        [JsonProperty("oob_code")]
        public string? OobCode { get; set; }

        [JsonProperty("binding_method")]
        public string? BindingMethod { get; set; }

        [JsonProperty("barcode_uri")]
        public string? BarcodeUri { get; set; }

        [JsonProperty("secret")]
        public string? Secret { get; set; }

        /// <summary>
        /// Nullable: when the JSON carries no recovery codes, this stays null rather than becoming
        /// an empty list.
        /// </summary>
        [JsonProperty("recovery_codes")]
        public IList<string>? RecoveryCodes { get; set; }
    }

    public class Authenticator
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("authenticator_type")]
        public string AuthenticatorType { get; set; } = string.Empty;

        [JsonProperty("oob_channel")]
        public string? OobChannel { get; set; }

        [JsonProperty("name")]
        public string? Name { get; set; }

        [JsonProperty("active")]
        public bool Active { get; set; }
    }

    public class DeleteMfaAuthenticatorRequest
    {
        public string AccessToken { get; set; } = string.Empty;

        /// <summary>
        /// The Id of an Authenticator as listed for the user.
        /// </summary>
        public string AuthenticatorId { get; set; } = string.Empty;
    }

    /// <summary>Request for a token with the out-of-band code and the code the user received.</summary>
    public class MfaOobTokenRequest : ClientAuthenticationRequestBase
    {
        public string MfaToken { get; set; } = string.Empty;

        public string OobCode { get; set; } = string.Empty;

        public string? BindingCode { get; set; }
    }

    /// <summary>Request for a token with a one-time password.</summary>
    public class MfaOtpTokenRequest : ClientAuthenticationRequestBase
    {
        public string MfaToken { get; set; } = string.Empty;

        public string Otp { get; set; } = string.Empty;
    }

    /// <summary>Request for a token with a recovery code.</summary>
    public class MfaRecoveryCodeRequest : ClientAuthenticationRequestBase
    {
        public string MfaToken { get; set; } = string.Empty;

        public string RecoveryCode { get; set; } = string.Empty;
    }

    /// <summary>Tokens issued by an MFA grant.</summary>
    public abstract class MfaTokenResponseBase : AccessTokenResponse
    {
    }

    public class MfaOobTokenResponse : MfaTokenResponseBase
    {
    }

    public class MfaOtpTokenResponse : MfaTokenResponseBase
    {
    }

    public class MfaRecoveryCodeResponse : MfaTokenResponseBase
    {
        /// <summary>The recovery code that replaces the one just used.</summary>
        [JsonProperty("recovery_code")]
        public string? RecoveryCode { get; set; }
    }

    /// <summary>Request to challenge one of the user's authenticators.</summary>
    public class MfaChallengeRequest : ClientAuthenticationRequestBase
    {
        public string MfaToken { get; set; } = string.Empty;

        /// <summary>"otp" or "oob".</summary>
        public string ChallengeType { get; set; } = string.Empty;

        /// <summary>
        /// Optional id of one Authenticator to challenge; null names none.
        /// </summary>
        public string? AuthenticatorId { get; set; }
    }

    public class MfaChallengeResponse
    {
        [JsonProperty("challenge_type")]
        public string ChallengeType { get; set; } = string.Empty;

        [JsonProperty("oob_code")]
        public string? OobCode { get; set; }

        [JsonProperty("binding_method")]
        public string? BindingMethod { get; set; }
    }
}
