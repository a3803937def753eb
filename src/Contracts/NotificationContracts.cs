/*
 * Enums describing notifications: their type and priority, the device platform and status, and the
 * delivery status.
 */
namespace Origin.Client.Contracts
{
    public enum NotificationType
    {
        MfaApproval,
        SecurityAlert,
        PasswordReset,
        AccountActivity,
        SystemNotification
    }

    public enum NotificationPriority
    {
        Low,
        Normal,
        High
    }

    public enum DevicePlatform
    {
        /// <summary>
        /// Unknown is the first member with no explicit value, so it is 0 and therefore the default
        /// of any uninitialized DevicePlatform.
        /// </summary>
        Unknown,
        Ios,
        Android
    }

    public enum DeviceStatus
    {
        Active,
        Disabled,
        TokenExpired,
        Removed,
        Blocked
    }

    public enum DeliveryStatus
    {
        Pending,
        Sent,
        Delivered,
        Opened,
        Failed,
        Expired,
        Cancelled
    }
}
