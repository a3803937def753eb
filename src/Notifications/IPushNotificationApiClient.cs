using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Origin.Client.Contracts;

namespace Origin.Client.Notifications;

/// <summary>
/// Push notification API client interface
/// </summary>
public partial interface IPushNotificationApiClient
{
    /// <summary>
    /// Gets push notification configuration
    /// </summary>
    Task<PushConfigResponse> GetConfigAsync(string? tenantId = null, CancellationToken ct = default);

    /// <summary>
    /// Creates a new push notification configuration
    /// </summary>
    Task<PushConfigResponse> CreateConfigAsync(CreatePushConfigRequest request, string? tenantId = null, CancellationToken ct = default);

    /// <summary>
    /// Updates an existing push notification configuration
    /// </summary>
    Task<PushConfigResponse> UpdateConfigAsync(string id, UpdatePushConfigRequest request, CancellationToken ct = default);

    /// <summary>
    /// Tests a push notification configuration
    /// </summary>
    Task<PushNotificationResponse> TestConfigAsync(string id, CancellationToken ct = default);

    /// <summary>
    /// Deletes a push notification configuration
    /// </summary>
    Task DeleteConfigAsync(string id, CancellationToken ct = default);

    /// <summary>
    /// Registers an MFA push device
    /// </summary>
    Task<DeviceResponse> RegisterDeviceAsync(RegisterDeviceRequest request, string? tenantId = null, CancellationToken ct = default);

    /// <summary>
    /// Gets list of registered MFA devices
    /// </summary>
    Task<List<DeviceResponse>> GetDevicesAsync(string? tenantId = null, CancellationToken ct = default);

    /// <summary>
    /// Gets a specific MFA device by ID
    /// </summary>
    Task<DeviceResponse> GetDeviceAsync(string id, CancellationToken ct = default);

    /// <summary>
    /// Unregisters an MFA device
    /// </summary>
    Task UnregisterDeviceAsync(string id, CancellationToken ct = default);

    /// <summary>
    /// Updates a device token (for token refresh scenarios)
    /// </summary>
    Task<DeviceResponse> UpdateDeviceTokenAsync(string id, string newToken, CancellationToken ct = default);

    /// <summary>
    /// Sends a test push notification
    /// </summary>
    Task<PushNotificationResponse> SendNotificationAsync(SendPushNotificationRequest request, string? tenantId = null, CancellationToken ct = default);

    /// <summary>
    /// Gets delivery statistics
    /// </summary>
    Task<Dictionary<DeliveryStatus, long>> GetDeliveryStatsAsync(string? tenantId = null, DateTime? startDate = null, DateTime? endDate = null, CancellationToken ct = default);
}
