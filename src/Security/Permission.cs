namespace Origin.Client.Security;

/// <summary>
/// A permission granted directly to a tenant user.
/// </summary>
public sealed class Permission
{
    /// <summary>The permission name, e.g. "users.read".</summary>
    public string Name { get; set; } = string.Empty;
}
