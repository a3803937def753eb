/*
 * Holds the claims of a user-info JSON document for Newtonsoft.Json. Each JsonProperty attribute
 * binds a snake_case claim name to a property, and two claims go through custom converters. Any
 * JSON property with no matching member lands in AdditionalClaims. Missing claims leave their
 * properties null, except UserId, which starts as an empty string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Origin.Client.Authentication;
using Origin.Client.Authentication.Models;
using Origin.Client.Core.Serialization;
using System.Collections.Generic;

public class UserInfo
{
    [JsonProperty("name")]
    public string FullName { get; set; }

    [JsonProperty("given_name")]
    public string FirstName { get; set; }

    [JsonProperty("family_name")]
    public string LastName { get; set; }

    [JsonProperty("middle_name")]
    public string MiddleName { get; set; }

    [JsonProperty("nickname")]
    public string NickName { get; set; }

    [JsonProperty("preferred_username")]
    public string PreferredUsername { get; set; }

    [JsonProperty("profile")]
    public string Profile { get; set; }

    [JsonProperty("picture")]
    public string Picture { get; set; }

    [JsonProperty("website")]
    public string Website { get; set; }

    [JsonProperty("email")]
    public string Email { get; set; }

    /// <summary>
    /// Nullable, so an absent claim stays distinct from an explicit false.
    /// </summary>
    [JsonProperty("email_verified")]
    public bool? EmailVerified { get; set; }

    [JsonProperty("gender")]
    public string Gender { get; set; }

    [JsonProperty("birthdate")]
    public string Birthdate { get; set; }

    [JsonProperty("zoneinfo")]
    public string ZoneInformation { get; set; }

    [JsonProperty("locale")]
    [JsonConverter(typeof(StringOrObjectAsStringConverter))]
    public string Locale { get; set; }

    [JsonProperty("phone_number")]
    public string PhoneNumber { get; set; }

    [JsonProperty("phone_number_verified")]
    public bool? PhoneNumberVerified { get; set; }

    [JsonProperty("address")]
    public UserInfoAddress Address { get; set; }

    [JsonProperty("updated_at")]
    [JsonConverter(typeof(FlexibleDateTimeConverter))]
    public DateTime? UpdatedAt { get; set; }

    /// <summary>
    /// Newtonsoft fills this with every JSON property not bound to another member, and writes its
    /// entries back out when serializing.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JToken> AdditionalClaims { get; set; }

    /// <summary>
    /// Mapped from sub; an empty string rather than null when the claim is missing.
    /// </summary>
    [JsonProperty("sub")]
    public string UserId { get; set; } = string.Empty;
}
