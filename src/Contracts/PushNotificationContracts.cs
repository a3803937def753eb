namespace Origin.Client.Contracts;

/// <summary>
/// APNS credentials of a push configuration.
/// </summary>
public class ApnsConfigRequest
{
    public string BundleId { get; set; } = string.Empty;
    public string TeamId { get; set; } = string.Empty;
    public string KeyId { get; set; } = string.Empty;
    public string PrivateKey { get; set; } = string.Empty;
    public bool UseSandbox { get; set; }
}

/// <summary>
/// FCM credentials of a push configuration.
/// </summary>
public class FcmConfigRequest
{
    public string ProjectId { get; set; } = string.Empty;
    public string ServiceAccountJson { get; set; } = string.Empty;
}

/// <summary>
/// Request to register a device for MFA push.
/// </summary>
public class RegisterDeviceRequest
{
    public string UserId { get; set; } = string.Empty;
    public DevicePlatform Platform { get; set; }
    public string Token { get; set; } = string.Empty;
    public string? DeviceName { get; set; }
}

/// <summary>
/// A registered device.
/// </summary>
public class DeviceResponse
{
    public string Id { get; set; } = string.Empty;
    public string? TenantId { get; set; }
    public string UserId { get; set; } = string.Empty;
    public DevicePlatform Platform { get; set; }
    public DeviceStatus Status { get; set; }
    public string? DeviceName { get; set; }
    public string Token { get; set; } = string.Empty;
    public DateTime RegisteredAt { get; set; }
    public DateTime? LastSeenAt { get; set; }
}

/// <summary>
/// Request to send a push notification to a user's devices, or to one device.
/// </summary>
public class SendPushNotificationRequest
{
    public string UserId { get; set; } = string.Empty;
    public string? DeviceId { get; set; }
    public NotificationType Type { get; set; }
    public NotificationPriority Priority { get; set; } = NotificationPriority.Normal;
    public string Title { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    public Dictionary<string, string>? Data { get; set; }
}

/// <summary>
/// The outcome of a push notification.
/// </summary>
public class PushNotificationResponse
{
    public string Id { get; set; } = string.Empty;
    public DeliveryStatus Status { get; set; }
    public int DeviceCount { get; set; }
    public string? Error { get; set; }
    public DateTime CreatedAt { get; set; }
}
