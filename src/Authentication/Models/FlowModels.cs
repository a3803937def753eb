/*
 * Defines the request and response types for sign-up, passwordless start, the device flow, pushed
 * authorization and the user-info address. Responses and the JSON-sent SignupUserRequest map to
 * wire names through Newtonsoft JsonProperty attributes. The request types that derive from
 * ClientAuthenticationRequestBase have no such attributes. AuthenticationApiClient copies their
 * properties into form or dictionary fields by hand, so renaming a property there does not change
 * the wire name.
 */
namespace Origin.Client.Authentication.Models
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>Request to sign up a user with a password.</summary>
    public class SignupUserRequest : UserMaintenanceRequestBase
    {
        /// <summary>
        /// Sent to the signup path as part of the whole serialized object, together with the base
        /// class's members.
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; } = string.Empty;

        [JsonProperty("username")]
        public string? Username { get; set; }

        [JsonProperty("name")]
        public string? Name { get; set; }

        [JsonProperty("phone_number")]
        public string? PhoneNumber { get; set; }

        /// <summary>
        /// Further profile claims (address, locale and the like) stored with the user.
        /// </summary>
        [JsonProperty("user_metadata")]
        public IDictionary<string, object>? UserMetadata { get; set; }
    }

    /// <summary>
    /// Properties missing from the JSON keep their defaults: Id and Email are "", and EmailVerified
    /// is false.
    /// </summary>
    public class SignupUserResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("email")]
        public string Email { get; set; } = string.Empty;

        [JsonProperty("email_verified")]
        public bool EmailVerified { get; set; }

        [JsonProperty("username")]
        public string? Username { get; set; }
    }

    /// <summary>Request to send a passwordless link or code by email.</summary>
    public class PasswordlessEmailRequest : ClientAuthenticationRequestBase
    {
        public string Email { get; set; } = string.Empty;

        /// <summary>
        /// Sent as the "send" field, using the member name in lower case.
        /// </summary>
        public PasswordlessEmailRequestType Type { get; set; }
    }

    public class PasswordlessEmailResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("email")]
        public string Email { get; set; } = string.Empty;

        [JsonProperty("email_verified")]
        public bool EmailVerified { get; set; }
    }

    /// <summary>Request to send a passwordless code by SMS.</summary>
    public class PasswordlessSmsRequest : ClientAuthenticationRequestBase
    {
        /// <summary>
        /// Sent as phone_number and dropped when empty.
        /// </summary>
        public string PhoneNumber { get; set; } = string.Empty;
    }

    public class PasswordlessSmsResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("phone_number")]
        public string PhoneNumber { get; set; } = string.Empty;

        [JsonProperty("phone_verified")]
        public bool PhoneVerified { get; set; }
    }

    /// <summary>Request to start the device authorization flow.</summary>
    public class DeviceCodeRequest : ClientAuthenticationRequestBase
    {
        public string? Scope { get; set; }

        public string? Audience { get; set; }
    }

    /// <summary>
    /// Read from the oauth/device/code response. DeviceCode feeds the device-code grant.
    /// </summary>
    public class DeviceCodeResponse
    {
        [JsonProperty("device_code")]
        public string DeviceCode { get; set; } = string.Empty;

        /// <summary>
        /// This is the code the user enters at VerificationUri.
        /// </summary>
        [JsonProperty("user_code")]
        public string UserCode { get; set; } = string.Empty;

        [JsonProperty("verification_uri")]
        public string VerificationUri { get; set; } = string.Empty;

        [JsonProperty("verification_uri_complete")]
        public string? VerificationUriComplete { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        /// <summary>Seconds to wait between polls of the token endpoint.</summary>
        [JsonProperty("interval")]
        public int Interval { get; set; }
    }

    /// <summary>Authorization request pushed to the server ahead of the redirect.</summary>
    public class PushedAuthorizationRequest : ClientAuthenticationRequestBase
    {
        /// <summary>
        /// Code and Token map to "code" and "token"; every other value is sent as "id_token".
        /// </summary>
        public AuthorizationResponseType ResponseType { get; set; }

        /// <summary>
        /// Only FormPost is sent, as "form_post"; null or any other mode leaves response_mode out.
        /// </summary>
        public AuthorizationResponseMode? ResponseMode { get; set; }

        /// <summary>
        /// Sent as redirect_uri and dropped when empty.
        /// </summary>
        public string RedirectUri { get; set; } = string.Empty;

        public string? Scope { get; set; }

        /// <summary>
        /// State and Nonce are sent only when non-empty.
        /// </summary>
        public string? State { get; set; }

        public string? Nonce { get; set; }
    }

    public class PushedAuthorizationRequestResponse
    {
        /// <summary>Passed to the authorization endpoint in place of the request parameters.</summary>
        [JsonProperty("request_uri")]
        public string RequestUri { get; set; } = string.Empty;

        /// <summary>
        /// A missing expires_in reads as 0.
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
    }

    /// <summary>The address claim of the user-info endpoint.</summary>
    public class UserInfoAddress
    {
        /// <summary>
        /// Every address member is optional and stays null when the claim lacks it.
        /// </summary>
        [JsonProperty("formatted")]
        public string? Formatted { get; set; }

        [JsonProperty("street_address")]
        public string? StreetAddress { get; set; }

        [JsonProperty("locality")]
        public string? Locality { get; set; }

        [JsonProperty("region")]
        public string? Region { get; set; }

        [JsonProperty("postal_code")]
        public string? PostalCode { get; set; }

        [JsonProperty("country")]
        public string? Country { get; set; }
    }
}
