/*
 * Three scope levels, whose declaration order gives them the values 0 to 2.
 */
namespace Origin.Client.Security
{
    public enum TenantScope
    {
        PlatformOperator,
        TenantOperator,
        TenantUser
    }
}
