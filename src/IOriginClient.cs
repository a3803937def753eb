/*
 * Describes the surface of OriginClient as an interface: the shared HttpClient and options, plus
 * one sub-client per API area, each exposed through a getter only.
 */
using Origin.Client.Audit;
using Origin.Client.Authentication;
using Origin.Client.Billing;
using Origin.Client.Configuration;
using Origin.Client.Health;
using Origin.Client.Mfa;
using Origin.Client.OAuth;
using Origin.Client.Security;
using Origin.Client.Sessions;
using Origin.Client.Tenants;
using Origin.Client.Tokens;
using Origin.Client.Users;
using Origin.Client.Webhooks;

namespace Origin.Client;

/// <summary>
/// The sub-clients of the Origin Authorization API, as exposed by <see cref="OriginClient"/>.
/// </summary>
public interface IOriginClient
{
    HttpClient HttpClient { get; }
    OriginClientOptions Options { get; }
    AuthClient Auth { get; }
    UsersClient Users { get; }
    TenantsClient Tenants { get; }
    PermissionsClient Permissions { get; }
    OAuthClient OAuth { get; }
    MfaClient Mfa { get; }
    SessionsClient Sessions { get; }
    WebhooksClient Webhooks { get; }
    BillingClient Billing { get; }
    AuditClient Audit { get; }
    HealthClient Health { get; }
    TokensClient Tokens { get; }
}
