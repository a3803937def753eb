namespace Origin.Client.Authentication.Models.Ciba
{
    using Newtonsoft.Json;

    /// <summary>Request to start a client-initiated backchannel authorization for a user.</summary>
    public class ClientInitiatedBackchannelAuthorizationRequest : ClientAuthenticationRequestBase
    {
        /// <summary>Identifies the user, e.g. by email.</summary>
        public string LoginHint { get; set; } = string.Empty;

        /// <summary>Shown to the user on the device that approves.</summary>
        public string? BindingMessage { get; set; }

        public string? Scope { get; set; }

        public string? Audience { get; set; }
    }

    /// <summary>Request for the token of a backchannel authorization.</summary>
    public class ClientInitiatedBackchannelAuthorizationTokenRequest : ClientAuthenticationRequestBase
    {
        public string AuthRequestId { get; set; } = string.Empty;
    }

    public class AuthorizationResponse
    {
        [JsonProperty("auth_req_id")]
        public string AuthRequestId { get; set; } = string.Empty;

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("interval")]
        public int? Interval { get; set; }
    }
}
