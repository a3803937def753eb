using Origin.Client.Contracts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Origin.Client.Notifications
{
    /// <summary>
    /// Implementations are IDisposable, so the owner must dispose them.
    /// </summary>
    public interface IPushNotificationApiClient : IDisposable
    {
        Uri BaseUri { get; }

        /// <summary>
        /// The result is nullable, so callers must handle a null config. tenantId is optional.
        /// </summary>
        Task<PushConfigResponse?> GetConfigAsync(string? tenantId = null, System.Threading.CancellationToken ct = default);
        Task<PushConfigResponse> CreateConfigAsync(CreatePushConfigRequest request, string? tenantId = null, System.Threading.CancellationToken ct = default);
        /// <summary>
        /// Update, test and delete address a config by id only, with no tenantId argument.
        /// </summary>
        Task<PushConfigResponse> UpdateConfigAsync(string id, UpdatePushConfigRequest request, System.Threading.CancellationToken ct = default);
        Task<PushNotificationResponse> TestConfigAsync(string id, System.Threading.CancellationToken ct = default);
        Task DeleteConfigAsync(string id, System.Threading.CancellationToken ct = default);

        Task<DeviceResponse> RegisterDeviceAsync(RegisterDeviceRequest request, string? tenantId = null, System.Threading.CancellationToken ct = default);
        Task<List<DeviceResponse>> GetDevicesAsync(string? tenantId = null, System.Threading.CancellationToken ct = default);
        Task<DeviceResponse?> GetDeviceAsync(string id, System.Threading.CancellationToken ct = default);
        Task UnregisterDeviceAsync(string id, System.Threading.CancellationToken ct = default);
        Task<DeviceResponse> UpdateDeviceTokenAsync(string id, string newToken, System.Threading.CancellationToken ct = default);

        Task<PushNotificationResponse> SendNotificationAsync(SendPushNotificationRequest request, string? tenantId = null, System.Threading.CancellationToken ct = default);
        /// <summary>
        /// Counts are keyed by DeliveryStatus. Both date bounds and the tenant are optional and
        /// null by default.
        /// </summary>
        Task<Dictionary<DeliveryStatus, long>> GetDeliveryStatsAsync(string? tenantId = null, DateTime? startDate = null, DateTime? endDate = null, System.Threading.CancellationToken ct = default);
    }
}
