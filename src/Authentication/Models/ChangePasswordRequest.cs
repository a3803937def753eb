namespace Origin.Client.Authentication.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// Request object for changing a user's password.
    /// This request triggers a password change confirmation email to be sent to the user.
    /// </summary>
    public class ChangePasswordRequest : UserMaintenanceRequestBase
    {
        /// <summary>
        /// Gets or sets the ID of the organization the user will authenticate within.
        /// </summary>
        [JsonProperty("organization")]
        public string? Organization { get; set; }
    }
}
