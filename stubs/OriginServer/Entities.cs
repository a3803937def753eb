using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Origin.StandIn;

/// <summary>A message the stand-in would have sent by email, SMS or push.</summary>
public sealed record OutboxMessage(string Channel, string To, string Text, DateTime SentAt);

public sealed partial class OriginStandIn
{
    internal sealed class User
    {
        public string Id { get; set; } = NewId("usr");
        public string Email { get; set; } = string.Empty;
        public string? DisplayName { get; set; }
        public string? PhoneNumber { get; set; }
        public string? TenantId { get; set; }
        public string Status { get; set; } = "active";
        public JsonObject? CustomFields { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        [JsonIgnore] public string? Username { get; set; }
        [JsonIgnore] public string? Password { get; set; }
        [JsonIgnore] public JsonObject? Metadata { get; set; }
        [JsonIgnore] public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
        [JsonIgnore] public List<string> Permissions { get; } = new();
        [JsonIgnore] public List<string> RecoveryCodes { get; } = new();
    }

    internal sealed class Token
    {
        [JsonIgnore] public string Value { get; set; } = NewSecret();
        public string Id { get; set; } = NewId("tok");
        public string TokenType { get; set; } = "access";
        public string ClientId { get; set; } = string.Empty;
        public string? UserId { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime ExpiresAt { get; set; }
        [JsonIgnore] public string? SessionId { get; set; }
        [JsonIgnore] public string? Scope { get; set; }
        [JsonIgnore] public string Issuer { get; set; } = string.Empty;
        [JsonIgnore] public bool Revoked { get; set; }
    }

    internal sealed class Session
    {
        public string Id { get; set; } = NewId("ses");
        public string UserId { get; set; } = string.Empty;
        public string? IpAddress { get; set; }
        public string? UserAgent { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime LastActiveAt { get; set; } = DateTime.UtcNow;
    }

    /// <summary>A short-lived grant: an authorization, device or OOB code, a passwordless code or flow, a challenge.</summary>
    internal sealed class Grant
    {
        public string Kind { get; set; } = string.Empty;
        public string? ClientId { get; set; }
        public string? UserId { get; set; }
        public string? Code { get; set; }
        public string Status { get; set; } = "pending";
        public DateTime ExpiresAt { get; set; } = DateTime.UtcNow.AddMinutes(10);
        public JsonObject Params { get; set; } = new();
        public bool Expired => DateTime.UtcNow > ExpiresAt;
    }

    /// <summary>An MFA push approval, also the pending decision of a backchannel authorization.</summary>
    internal sealed class Approval
    {
        public string Id { get; set; } = NewId("apr");
        public string RequestId { get; set; } = NewSecret();
        public string UserId { get; set; } = string.Empty;
        public string? TenantId { get; set; }
        public string DeviceId { get; set; } = string.Empty;
        public string Method { get; set; } = "Push";
        public string? ChallengeData { get; set; }
        [JsonIgnore] public string State { get; set; } = "Pending";
        public string ApprovalStatus => State == "Pending" && DateTime.UtcNow > ExpiresAtUtc ? "Expired" : State;
        public string? Decision { get; set; }
        public DateTime? DecisionAtUtc { get; set; }
        public DateTime? ReadAtUtc { get; set; }
        public DateTime ExpiresAtUtc { get; set; } = DateTime.UtcNow.AddMinutes(5);
        public string? PushNotificationId { get; set; }
        public bool PushDelivered { get; set; }
        public DateTime CreatedOnUtc { get; set; } = DateTime.UtcNow;
        public DateTime LastModifiedOnUtc { get; set; } = DateTime.UtcNow;
        [JsonIgnore] public string? ClientId { get; set; }
        [JsonIgnore] public string? Scope { get; set; }
        [JsonIgnore] public bool TokensIssued { get; set; }
    }

    /// <summary>An MFA factor: a device of the platform's MFA API or an authenticator of the authentication API.</summary>
    internal sealed class Factor
    {
        public string Id { get; set; } = NewId("mfa");
        public string Type { get; set; } = string.Empty;
        public string AuthenticatorType => Type;
        public string? OobChannel { get; set; }
        public string Name { get; set; } = string.Empty;
        public bool Active { get; set; }
        public DateTime EnrolledAt { get; set; } = DateTime.UtcNow;
        public DateTime? LastUsedAt { get; set; }
        [JsonIgnore] public string UserId { get; set; } = string.Empty;
        [JsonIgnore] public byte[] Secret { get; set; } = Array.Empty<byte>();
    }

    internal sealed class Tenant
    {
        public string Id { get; set; } = NewId("ten");
        public string Name { get; set; } = string.Empty;
        public string? ContactEmail { get; set; }
        public string? Domain { get; set; }
        public string Status { get; set; } = "active";
        public JsonObject? Settings { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        [JsonIgnore] public JsonObject TenantSettings { get; set; } = new();
    }

    internal sealed class AuditEntry
    {
        public string Id { get; set; } = NewId("aud");
        public string TenantId { get; set; } = string.Empty;
        public string Action { get; set; } = string.Empty;
        public string? ActorId { get; set; }
        public string? TargetId { get; set; }
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    }
}
