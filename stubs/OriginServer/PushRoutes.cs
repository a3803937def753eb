using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Origin.StandIn;

/// <summary>
/// The push service, at the root (camelCase JSON, enums as numbers). APNS and FCM can't be had: a
/// configuration is tested by checking that its credentials are complete, and a notification to a
/// user's active devices lands in the outbox. A notification of type MfaApproval opens a pending MFA
/// push approval for the user.
/// </summary>
public sealed partial class OriginStandIn
{
    // The numbers of the client's enums: ConfigStatus, DeviceStatus, DeliveryStatus, NotificationType.
    private const int ConfigDraft = 0, ConfigActive = 1, ConfigError = 3;
    private const int DeviceActive = 0;
    private const int DeliverySent = 1, DeliveryFailed = 4;
    private const int NotificationMfaApproval = 0;
    private static readonly string[] DeliveryStatusNames = ["Pending", "Sent", "Delivered", "Opened", "Failed", "Expired", "Cancelled"];

    private readonly ConcurrentDictionary<string, PushConfig> _pushConfigs = new();
    private readonly ConcurrentDictionary<string, PushDevice> _pushDevices = new();
    private readonly ConcurrentDictionary<string, PushNotification> _notifications = new();

    internal sealed class PushConfig
    {
        public string Id { get; set; } = NewId("pcf");
        public string? TenantId { get; set; }
        public int DeploymentMode { get; set; }
        public int Status { get; set; } = ConfigDraft;
        public bool HasApnsConfig => Apns != null;
        public bool HasFcmConfig => Fcm != null;
        public string? ApnsBundleId => Str(Apns, "bundleId");
        public string? FcmProjectId => Str(Fcm, "projectId");
        public JsonNode? AppInfo { get; set; }
        public string? Notes { get; set; }
        public DateTime? LastTestedAt { get; set; }
        public string? TestResult { get; set; }
        public DateTime CreatedOnUtc { get; set; } = DateTime.UtcNow;
        public DateTime LastModifiedOnUtc { get; set; } = DateTime.UtcNow;
        [JsonIgnore] public JsonObject? Apns { get; set; }
        [JsonIgnore] public JsonObject? Fcm { get; set; }

        public void Apply(JsonObject p)
        {
            DeploymentMode = (int?)p["deploymentMode"] ?? DeploymentMode;
            Status = (int?)p["status"] ?? Status;
            Apns = p["apnsConfig"]?.DeepClone() as JsonObject ?? Apns;
            Fcm = p["fcmConfig"]?.DeepClone() as JsonObject ?? Fcm;
            AppInfo = p["appInfo"]?.DeepClone() ?? AppInfo;
            Notes = Str(p, "notes") ?? Notes;
            LastModifiedOnUtc = DateTime.UtcNow;
        }
    }

    internal sealed class PushDevice
    {
        public string Id { get; set; } = NewId("dev");
        public string? TenantId { get; set; }
        public string UserId { get; set; } = string.Empty;
        public int Platform { get; set; }
        public int Status { get; set; } = DeviceActive;
        public string? DeviceName { get; set; }
        public string Token { get; set; } = string.Empty;
        public DateTime RegisteredAt { get; set; } = DateTime.UtcNow;
        public DateTime? LastSeenAt { get; set; }
    }

    internal sealed class PushNotification
    {
        public string Id { get; set; } = NewId("pn");
        public int Status { get; set; }
        public int DeviceCount { get; set; }
        public string? Error { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        [JsonIgnore] public string? TenantId { get; set; }
    }

    private void MapPush(WebApplication app)
    {
        app.MapGet("/push/config", (string? tenantId) => _pushConfigs.Values.FirstOrDefault(c => c.TenantId == tenantId) is { } config
            ? Json(config) : Error(404, "not_found", "no push configuration"));
        app.MapPost("/push/config", async (string? tenantId, HttpRequest request) =>
        {
            if (_pushConfigs.Values.Any(c => c.TenantId == tenantId)) return Error(409, "conflict", "the tenant has a push configuration");
            var config = new PushConfig { TenantId = tenantId };
            config.Apply(await ReadParamsAsync(request));
            _pushConfigs[config.Id] = config;
            return Json(config, 201);
        });
        app.MapPut("/push/config/{id}", async (string id, HttpRequest request) =>
        {
            if (!_pushConfigs.TryGetValue(id, out var config)) return Error(404, "not_found", "unknown push configuration");
            config.Apply(await ReadParamsAsync(request));
            return Json(config);
        });
        app.MapPost("/push/config/{id}/test", (string id) =>
        {
            if (!_pushConfigs.TryGetValue(id, out var config)) return Error(404, "not_found", "unknown push configuration");
            var missing = new List<string>();
            if (config.Apns != null) missing.AddRange(new[] { "bundleId", "teamId", "keyId", "privateKey" }.Where(k => Str(config.Apns, k) == null).Select(k => "apnsConfig." + k));
            if (config.Fcm != null) missing.AddRange(new[] { "projectId", "serviceAccountJson" }.Where(k => Str(config.Fcm, k) == null).Select(k => "fcmConfig." + k));
            if (config.Apns == null && config.Fcm == null) missing.Add("apnsConfig or fcmConfig");
            config.LastTestedAt = DateTime.UtcNow;
            config.TestResult = missing.Count == 0 ? "credentials complete" : "missing " + string.Join(", ", missing);
            config.Status = missing.Count == 0 ? ConfigActive : ConfigError;
            var notification = new PushNotification { TenantId = config.TenantId, Status = missing.Count == 0 ? DeliverySent : DeliveryFailed, Error = missing.Count == 0 ? null : config.TestResult };
            _notifications[notification.Id] = notification;
            return Json(notification);
        });
        app.MapDelete("/push/config/{id}", (string id) => _pushConfigs.TryRemove(id, out _) ? Results.NoContent() : Error(404, "not_found", "unknown push configuration"));

        app.MapPost("/mfa/devices/register", async (string? tenantId, HttpRequest request) =>
        {
            var p = await ReadParamsAsync(request);
            if (Str(p, "userId") is not { } userId || Str(p, "token") is not { } token) return Error(400, "invalid_request", "userId and token are required");
            var device = new PushDevice { TenantId = tenantId, UserId = userId, Platform = (int?)p["platform"] ?? 0, DeviceName = Str(p, "deviceName"), Token = token, LastSeenAt = DateTime.UtcNow };
            _pushDevices[device.Id] = device;
            return Json(device, 201);
        });
        app.MapGet("/mfa/devices", (string? tenantId) => Json(_pushDevices.Values.Where(d => tenantId == null || d.TenantId == tenantId).OrderBy(d => d.RegisteredAt)));
        app.MapGet("/mfa/devices/{id}", (string id) => _pushDevices.TryGetValue(id, out var device) ? Json(device) : Error(404, "not_found", "unknown device"));
        app.MapDelete("/mfa/devices/{id}", (string id) => _pushDevices.TryRemove(id, out _) ? Results.NoContent() : Error(404, "not_found", "unknown device"));
        app.MapPut("/mfa/devices/{id}/token", async (string id, HttpRequest request) =>
        {
            if (!_pushDevices.TryGetValue(id, out var device)) return Error(404, "not_found", "unknown device");
            if (Str(await ReadParamsAsync(request), "token") is not { } token) return Error(400, "invalid_request", "token is required");
            device.Token = token;
            device.Status = DeviceActive;
            device.LastSeenAt = DateTime.UtcNow;
            return Json(device);
        });

        app.MapPost("/push/notifications/send", async (string? tenantId, HttpRequest request) =>
        {
            var p = await ReadParamsAsync(request);
            var userId = Str(p, "userId");
            var devices = _pushDevices.Values.Where(d => d.Status == DeviceActive && (Str(p, "deviceId") is { } deviceId ? d.Id == deviceId : d.UserId == userId)
                && (tenantId == null || d.TenantId == tenantId)).ToList();
            var notification = new PushNotification { TenantId = tenantId, DeviceCount = devices.Count, Status = devices.Count > 0 ? DeliverySent : DeliveryFailed, Error = devices.Count > 0 ? null : "no active device" };
            _notifications[notification.Id] = notification;
            foreach (var device in devices) Send("push", device.Token, $"{Str(p, "title")}: {Str(p, "body")}");
            if ((int?)p["type"] == NotificationMfaApproval && devices.Count > 0 && userId != null)
            {
                var approval = new Approval { UserId = userId, TenantId = tenantId, DeviceId = devices[0].Id, ChallengeData = Str(p, "body"), PushNotificationId = notification.Id, PushDelivered = true };
                _approvals[approval.Id] = approval;
            }

            return Json(notification);
        });
        app.MapGet("/push/notifications/stats", (string? tenantId, HttpRequest request) => Json(_notifications.Values
            .Where(n => (tenantId == null || n.TenantId == tenantId) && InRange(n.CreatedAt, request, "startDate", "endDate"))
            .GroupBy(n => DeliveryStatusNames[n.Status]).ToDictionary(g => g.Key, g => g.LongCount())));
    }
}
