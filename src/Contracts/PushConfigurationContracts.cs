namespace Origin.Client.Contracts;

/// <summary>
/// Request to create push configuration for deployment.
/// </summary>
public class CreatePushConfigRequest
{
    /// <summary>
    /// Gets or sets the deployment mode. Keep this type stable for API serialization.
    /// </summary>
    public DeploymentMode DeploymentMode { get; set; }
    /// <summary>
    /// Gets or sets the APNS configuration request.
    /// </summary>
    public ApnsConfigRequest? ApnsConfig { get; set; }
    /// <summary>
    /// Gets or sets the FCM configuration request.
    /// </summary>
    public FcmConfigRequest? FcmConfig { get; set; }
    /// <summary>
    /// Gets or sets the mobile application information request.
    /// </summary>
    public MobileAppInfoRequest? AppInfo { get; set; }
    /// <summary>
    /// Gets or sets the notes.
    /// </summary>
    public string? Notes { get; set; }
}

/// <summary>
/// Mobile app information request.
/// </summary>
public class MobileAppInfoRequest
{
    /// <summary>
    /// Gets or sets the application name. Defaults to an empty string. Do not rename or remove this property.
    /// </summary>
    public string AppName { get; set; } = string.Empty;
    /// <summary>
    /// Gets or sets the iOS bundle identifier.
    /// </summary>
    public string? IosBundleId { get; set; }
    /// <summary>
    /// Gets or sets the Android package name.
    /// </summary>
    public string? AndroidPackageName { get; set; }
    /// <summary>
    /// Gets or sets the App Store URL.
    /// </summary>
    public string? AppStoreUrl { get; set; }
    /// <summary>
    /// Gets or sets the Play Store URL.
    /// </summary>
    public string? PlayStoreUrl { get; set; }
}

/// <summary>
/// Request to update push configuration.
/// </summary>
public class UpdatePushConfigRequest
{
    /// <summary>
    /// Gets or sets the push configuration identifier. Defaults to an empty string. Do not rename or remove this property.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    /// <summary>
    /// Gets or sets the deployment mode. Keep this type stable for API serialization.
    /// </summary>
    public DeploymentMode? DeploymentMode { get; set; }
    /// <summary>
    /// Gets or sets the APNS configuration request.
    /// </summary>
    public ApnsConfigRequest? ApnsConfig { get; set; }
    /// <summary>
    /// Gets or sets the FCM configuration request.
    /// </summary>
    public FcmConfigRequest? FcmConfig { get; set; }
    /// <summary>
    /// Gets or sets the mobile application information request.
    /// </summary>
    public MobileAppInfoRequest? AppInfo { get; set; }
    /// <summary>
    /// Gets or sets the status. Keep this type stable for API serialization.
    /// </summary>
    public ConfigStatus? Status { get; set; }
    /// <summary>
    /// Gets or sets the notes.
    /// </summary>
    public string? Notes { get; set; }
}

/// <summary>
/// Response from push configuration.
/// </summary>
public class PushConfigResponse
{
    /// <summary>
    /// Gets or sets the push configuration identifier. Defaults to an empty string. Do not rename or remove this property.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    /// <summary>
    /// Gets or sets the tenant identifier. Keep this model stable for API serialization.
    /// </summary>
    public string? TenantId { get; set; }
    /// <summary>
    /// Gets or sets the deployment mode. Keep this model stable for API serialization.
    /// </summary>
    public DeploymentMode DeploymentMode { get; set; }
    /// <summary>
    /// Gets or sets the configuration status. Keep this model stable for API serialization.
    /// </summary>
    public ConfigStatus Status { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether the APNS configuration exists. Keep this model stable for API serialization.
    /// </summary>
    public bool HasApnsConfig { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether the FCM configuration exists. Keep this model stable for API serialization.
    /// </summary>
    public bool HasFcmConfig { get; set; }
    /// <summary>
    /// Gets or sets the APNS bundle identifier.
    /// </summary>
    public string? ApnsBundleId { get; set; }
    /// <summary>
    /// Gets or sets the FCM project identifier.
    /// </summary>
    public string? FcmProjectId { get; set; }
    /// <summary>
    /// Gets or sets the mobile application information response.
    /// </summary>
    public MobileAppInfoResponse? AppInfo { get; set; }
    /// <summary>
    /// Gets or sets the notes.
    /// </summary>
    public string? Notes { get; set; }
    /// <summary>
    /// Gets or sets the test timestamp.
    /// </summary>
    public DateTime? LastTestedAt { get; set; }
    /// <summary>
    /// Gets or sets the test result.
    /// </summary>
    public string? TestResult { get; set; }
    /// <summary>
    /// Gets or sets the creation time of the push configuration. Keep this model stable for API serialization.
    /// </summary>
    public DateTime CreatedOnUtc { get; set; }
    /// <summary>
    /// Gets or sets the last modification time of the push configuration. Keep this model stable for API serialization.
    /// </summary>
    public DateTime LastModifiedOnUtc { get; set; }
}

/// <summary>
/// Mobile app information response.
/// </summary>
public class MobileAppInfoResponse
{
    /// <summary>
    /// Gets or sets the application name. Defaults to an empty string. Do not rename or remove this property.
    /// </summary>
    public string AppName { get; set; } = string.Empty;
    /// <summary>
    /// Gets or sets the iOS bundle identifier.
    /// </summary>
    public string? IosBundleId { get; set; }
    /// <summary>
    /// Gets or sets the Android package name.
    /// </summary>
    public string? AndroidPackageName { get; set; }
    /// <summary>
    /// Gets or sets the App Store URL.
    /// </summary>
    public string? AppStoreUrl { get; set; }
    /// <summary>
    /// Gets or sets the Play Store URL.
    /// </summary>
    public string? PlayStoreUrl { get; set; }
}
