using System.Net;
using Origin.Client.Contracts;
using Origin.Client.Notifications;
using static Origin.Client.Tests.TestServer;

namespace Origin.Client.Tests;

public class PushNotificationTests
{
    [Fact]
    public async Task Configuration_CreateGetUpdateTestDelete()
    {
        var tenantId = NewTenantId();
        using var push = new PushNotificationApiClient(Instance.Address);

        // With only a bundle id, the APNs settings are incomplete and the configuration stays a
        // draft.
        var created = await push.CreateConfigAsync(new CreatePushConfigRequest
        {
            DeploymentMode = DeploymentMode.CustomTenantApp, ApnsConfig = new ApnsConfigRequest { BundleId = "com.acme.app" }, AppInfo = new MobileAppInfoRequest { AppName = "Acme" },
        }, tenantId);
        // A test of the incomplete configuration fails and names the missing APNs field.
        var incomplete = await push.TestConfigAsync(created.Id);
        // Completing the APNs fields lets the next test succeed; the read below finds the
        // configuration active.
        await push.UpdateConfigAsync(created.Id, new UpdatePushConfigRequest
        {
            Id = created.Id, ApnsConfig = new ApnsConfigRequest { BundleId = "com.acme.app", TeamId = "TEAM", KeyId = "KEY", PrivateKey = "PEM" }, Notes = "ready",
        });
        var complete = await push.TestConfigAsync(created.Id);
        var read = await push.GetConfigAsync(tenantId);
        await push.DeleteConfigAsync(created.Id);
        var gone = await Assert.ThrowsAsync<HttpRequestException>(() => push.GetConfigAsync(tenantId));

        Assert.Equal((DeploymentMode.CustomTenantApp, ConfigStatus.Draft, true, false), (created.DeploymentMode, created.Status, created.HasApnsConfig, created.HasFcmConfig));
        Assert.Equal(DeliveryStatus.Failed, incomplete.Status);
        Assert.Contains("apnsConfig.teamId", incomplete.Error);
        Assert.Equal(DeliveryStatus.Sent, complete.Status);
        Assert.Equal((ConfigStatus.Active, "com.acme.app", "ready", "Acme"), (read.Status, read.ApnsBundleId, read.Notes, read.AppInfo!.AppName));
        Assert.Equal(HttpStatusCode.NotFound, gone.StatusCode);
    }

    [Fact]
    public async Task Devices_RegisterListGetUpdateTokenUnregister()
    {
        var tenantId = NewTenantId();
        using var push = new PushNotificationApiClient(Instance.Address);

        var device = await push.RegisterDeviceAsync(new RegisterDeviceRequest { UserId = "usr-1", Platform = DevicePlatform.Android, Token = "fcm-1", DeviceName = "Pixel" }, tenantId);
        var listed = await push.GetDevicesAsync(tenantId);
        await push.UpdateDeviceTokenAsync(device.Id, "fcm-2");
        var read = await push.GetDeviceAsync(device.Id);
        await push.UnregisterDeviceAsync(device.Id);

        Assert.Equal((DevicePlatform.Android, DeviceStatus.Active), (device.Platform, device.Status));
        Assert.Equal(device.Id, Assert.Single(listed).Id);
        Assert.Equal("fcm-2", read.Token);
        Assert.Empty(await push.GetDevicesAsync(tenantId));
    }

    [Fact]
    public async Task Send_ReachesTheUsersDevices_AndDeliveryStatsCountTheOutcomes()
    {
        var tenantId = NewTenantId();
        using var push = new PushNotificationApiClient(Instance.Address);
        // Each tenant gets its own token, so the outbox lookup below finds this test's message.
        await push.RegisterDeviceAsync(new RegisterDeviceRequest { UserId = "usr-a", Token = "token-" + tenantId }, tenantId);

        var sent = await push.SendNotificationAsync(new SendPushNotificationRequest { UserId = "usr-a", Type = NotificationType.SecurityAlert, Title = "New sign-in", Body = "From Vienna" }, tenantId);
        // A user with no registered devices yields a failed send, not an error.
        var failed = await push.SendNotificationAsync(new SendPushNotificationRequest { UserId = "usr-without-devices", Title = "Hello" }, tenantId);
        // The window spans both sends, so each outcome is counted once.
        var stats = await push.GetDeliveryStatsAsync(tenantId, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));

        Assert.Equal((DeliveryStatus.Sent, 1), (sent.Status, sent.DeviceCount));
        Assert.Equal(DeliveryStatus.Failed, failed.Status);
        Assert.Equal("New sign-in: From Vienna", Instance.Outbox.Last(m => m.To == "token-" + tenantId).Text);
        Assert.Equal(new Dictionary<DeliveryStatus, long> { [DeliveryStatus.Sent] = 1, [DeliveryStatus.Failed] = 1 }, stats);
    }
}
