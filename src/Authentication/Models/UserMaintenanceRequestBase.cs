namespace Origin.Client.Authentication.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// Base for a user maintenance operation.
    /// </summary>
    public class UserMaintenanceRequestBase
    {
        /// <summary>
        /// Gets or sets the client ID.This is the client ID of the application.
        /// </summary>
        [JsonProperty("client_id")]
        public string ClientId { get; set; }

        /// <summary>
        /// Gets or sets the Identity Provider (IdP) realm for authentication.
        /// </summary>
        [JsonProperty("connection")]
        public string Connection { get; set; }

        /// <summary>
        /// Gets or sets the end-user's email address or account username.
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
