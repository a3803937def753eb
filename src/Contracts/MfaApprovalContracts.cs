namespace Origin.Client.Contracts;

/// <summary>
/// Request for MFA approval via push notification.
/// </summary>
public class MfaApprovalRequest
{
    /// <summary>
    /// Gets or sets the identifier of the approval request record.
    /// </summary>
    public string? Id { get; set; }
    /// <summary>
    /// Gets or sets the user identifier. Defaults to an empty string. Do not rename or remove this property.
    /// </summary>
    public string UserId { get; set; } = string.Empty;
    /// <summary>
    /// Gets or sets the optional tenant identifier.
    /// </summary>
    public string? TenantId { get; set; }
    /// <summary>
    /// Gets or sets the device identifier. Defaults to an empty string. Do not rename or remove this property.
    /// </summary>
    public string DeviceId { get; set; } = string.Empty;
    /// <summary>
    /// Gets or sets the nonce value used for request verification.
    /// </summary>
    public string? Nonce { get; set; }
    /// <summary>
    /// Gets or sets the optional session identifier.
    /// </summary>
    public string? SessionId { get; set; }
    /// <summary>
    /// Gets or sets the IP address associated with the approval request.
    /// </summary>
    public string? IpAddress { get; set; }
    /// <summary>
    /// Gets or sets the location associated with the approval request.
    /// </summary>
    public string? Location { get; set; }
    /// <summary>
    /// Gets or sets the client information payload. Keep this model stable for client integrations.
    /// </summary>
    public string? ClientInfo { get; set; }
    /// <summary>
    /// Gets or sets the challenge data associated with the request.
    /// </summary>
    public string? ChallengeData { get; set; }
    /// <summary>
    /// Gets or sets the request identifier. Defaults to an empty string. Do not rename or remove this property.
    /// </summary>
    public string RequestId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the MFA method. Defaults to "Push". Do not rename or remove this property.
    /// </summary>
    public string Method { get; set; } = "Push";
    /// <summary>
    /// Gets or sets the approval status. Keep this model stable for API serialization.
    /// </summary>
    public MfaApprovalStatus ApprovalStatus { get; set; }
    /// <summary>
    /// Gets or sets the approval decision.
    /// </summary>
    public MfaApprovalDecision? Decision { get; set; }
    /// <summary>
    /// Gets or sets the time when the decision was made.
    /// </summary>
    public DateTime? DecisionAtUtc { get; set; }
    /// <summary>
    /// Gets or sets the time when the request was read.
    /// </summary>
    public DateTime? ReadAtUtc { get; set; }
    /// <summary>
    /// Gets or sets the expiration time of the request. Keep this model stable for API serialization.
    /// </summary>
    public DateTime ExpiresAtUtc { get; set; }
    /// <summary>
    /// Gets or sets the push notification identifier.
    /// </summary>
    public string? PushNotificationId { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether the push notification was delivered.
    /// </summary>
    public bool PushDelivered { get; set; }
    /// <summary>
    /// Gets or sets the push notification error, if any.
    /// </summary>
    public string? PushError { get; set; }
    /// <summary>
    /// Gets or sets metadata for the request. Defaults to an empty dictionary. Do not rename or remove this property.
    /// </summary>
    public Dictionary<string, object> Metadata { get; set; } = new();
    /// <summary>
    /// Gets or sets the creation time of the request. Keep this model stable for API serialization.
    /// </summary>
    public DateTime CreatedOnUtc { get; set; }
    /// <summary>
    /// Gets or sets the last modification time of the request. Keep this model stable for API serialization.
    /// </summary>
    public DateTime LastModifiedOnUtc { get; set; }
}

/// <summary>
/// Response from MFA approval request.
/// </summary>
public class MfaApprovalResponse
{
    /// <summary>
    /// Gets or sets a value indicating whether the approval succeeded. Keep this model stable for API serialization.
    /// </summary>
    public bool Success { get; set; }
    /// <summary>
    /// Gets or sets the request identifier associated with the approval. Keep this model stable for API serialization.
    /// </summary>
    public string? RequestId { get; set; }
    /// <summary>
    /// Gets or sets the approval status.
    /// </summary>
    public MfaApprovalStatus? Status { get; set; }
    /// <summary>
    /// Gets or sets the error message, if any.
    /// </summary>
    public string? Error { get; set; }
    /// <summary>
    /// Gets or sets the UTC timestamp when the decision was made.
    /// </summary>
    public DateTime? DecisionAtUtc { get; set; }
}

/// <summary>
/// Response for request status check.
/// </summary>
public class MfaRequestStatusResponse
{
    /// <summary>
    /// Gets or sets the request identifier. Defaults to an empty string. Do not rename or remove this property.
    /// </summary>
    public string RequestId { get; set; } = string.Empty;
    /// <summary>
    /// Gets or sets the approval status. Keep this model stable for API serialization.
    /// </summary>
    public MfaApprovalStatus Status { get; set; }
    /// <summary>
    /// Gets or sets the approval decision.
    /// </summary>
    public MfaApprovalDecision? Decision { get; set; }
    /// <summary>
    /// Gets or sets the time when the decision was made.
    /// </summary>
    public DateTime? DecisionAtUtc { get; set; }
    /// <summary>
    /// Gets or sets the expiration time of the request. Keep this model stable for API serialization.
    /// </summary>
    public DateTime ExpiresAtUtc { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether the request has expired.
    /// </summary>
    public bool IsExpired { get; set; }
    /// <summary>
    /// Gets or sets the user identifier.
    /// </summary>
    public string? UserId { get; set; }
    /// <summary>
    /// Gets or sets the tenant identifier.
    /// </summary>
    public string? TenantId { get; set; }
}

/// <summary>
/// Request to approve a pending MFA request.
/// </summary>
public class ApproveMfaRequest
{
    /// <summary>
    /// Gets or sets the request identifier.
    /// </summary>
    public string RequestId { get; set; } = string.Empty;
    /// <summary>
    /// Gets or sets the identifier of the device that approves.
    /// </summary>
    public string? DeviceId { get; set; }
}

/// <summary>
/// Request to deny a pending MFA request.
/// </summary>
public class DenyMfaRequest
{
    /// <summary>
    /// Gets or sets the request identifier.
    /// </summary>
    public string RequestId { get; set; } = string.Empty;
    /// <summary>
    /// Gets or sets the reason for the denial.
    /// </summary>
    public string? Reason { get; set; }
}
