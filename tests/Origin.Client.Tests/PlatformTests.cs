using System.Net;
using Origin.Client.Authentication.Models;
using Origin.Client.Configuration;
using Origin.Client.Mfa;
using Origin.Client.OAuth;
using Origin.Client.Security;
using Origin.Client.Tenants;
using Origin.Client.Users;
using Origin.Client.Webhooks;
using static Origin.Client.Tests.TestServer;

namespace Origin.Client.Tests;

/// <summary>The sub-clients of an OriginClient resolved from AddOriginClient, against the stand-in.</summary>
public class PlatformTests
{
    [Fact]
    public async Task Health_ReportsTheServersStatus_AndPingIsFalseWhenItCannotBeReached()
    {
        var status = await NewOrigin().Health.GetStatusAsync();
        // Nothing is expected to listen on port 1 of loopback, so PingAsync has to report false
        // there rather than throw.
        using var unreachable = new OriginClient(new HttpClient(), new OriginClientOptions { BaseUrl = "http://127.0.0.1:1" });

        Assert.Equal("healthy", status.Status);
        Assert.Matches(@"^\d+ users$", status.Components["users"].Message);
        Assert.False(await unreachable.Health.PingAsync());
    }

    [Fact]
    public async Task Users_CreateGetUpdateListSearchDelete()
    {
        var origin = NewOrigin();
        await UseAdminTokenAsync(origin);
        var tenantId = NewTenantId();

        var ada = await origin.Users.CreateAsync(new CreateUserRequest { Email = $"ada.{tenantId}@example.com", DisplayName = "Ada", TenantId = tenantId });
        await origin.Users.CreateAsync(new CreateUserRequest { Email = $"bob.{tenantId}@example.com", DisplayName = "Bob", TenantId = tenantId });
        await origin.Users.UpdateAsync(ada.Id, new UpdateUserRequest { DisplayName = "Ada Lovelace", CustomFields = new() { ["team"] = "math" } });
        var fetched = await origin.Users.GetByIdAsync(ada.Id);
        // With two users and a page size of one, the page holds one item, Total is 2 and HasMore
        // is true.
        var page = await origin.Users.ListAsync(tenantId, pageSize: 1);
        // The lower-case query finds "Ada Lovelace", so the search must come after the update that
        // set that name.
        var found = await origin.Users.SearchAsync(tenantId, "lovelace");
        await origin.Users.DeleteAsync(ada.Id);
        var gone = await Assert.ThrowsAsync<HttpRequestException>(() => origin.Users.GetByIdAsync(ada.Id));

        Assert.Equal(("Ada Lovelace", "math"), (fetched.DisplayName, fetched.CustomFields!["team"]!.ToString()));
        Assert.Equal((2L, 1, true), (page.Total, page.Items.Count, page.HasMore));
        Assert.Equal(ada.Id, Assert.Single(found).Id);
        Assert.Equal(HttpStatusCode.NotFound, gone.StatusCode);
    }

    [Fact]
    public async Task Tenants_CreateUpdateSettingsCurrentArchiveAndList()
    {
        var origin = NewOrigin();
        // Creating a tenant needs the platform-operator scope, which the client checks before it
        // sends anything.
        origin.Options.TenantContext.SetScope(TenantScope.PlatformOperator);
        await UseAdminTokenAsync(origin);

        var tenant = await origin.Tenants.CreateAsync(new CreateTenantRequest { Name = "Acme", Domain = "acme.test" });
        await origin.Tenants.UpdateAsync(tenant.Id, new UpdateTenantRequest { Name = "Acme Corp" });
        await origin.Tenants.UpdateSettingsAsync(tenant.Id, new UpdateTenantSettingsRequest { MfaPolicy = new MfaPolicyDto { Required = true, AllowedMethods = ["totp"] } });
        // GetCurrentAsync answers for the bearer's tenant. Signing in a user created in the new
        // tenant puts that user's token on the client in place of the admin token.
        await SignInNewUserAsync(origin, tenant.Id);
        var current = await origin.Tenants.GetCurrentAsync();
        var settings = await origin.Tenants.GetSettingsAsync(tenant.Id);
        await origin.Tenants.ArchiveAsync(tenant.Id);
        var archived = await origin.Tenants.GetByIdAsync(tenant.Id);
        // Archived tenants from other tests share the server, so the page is made large enough to
        // include this one.
        var list = await origin.Tenants.ListAsync(pageSize: 100, status: "archived");

        Assert.Equal(("Acme Corp", "acme.test"), (current.Name, current.Domain));
        Assert.Equal((true, "totp"), (settings.MfaPolicy!.Required, Assert.Single(settings.MfaPolicy.AllowedMethods)));
        Assert.Equal("archived", archived.Status);
        Assert.Contains(list.Items, t => t.Id == tenant.Id);
    }

    [Fact]
    public async Task Permissions_AssignedWithTheManagementToken_AreListedBack()
    {
        var origin = NewOrigin();
        await SignInNewUserAsync(origin);
        var me = await origin.Users.GetCurrentUserAsync();
        // The permissions calls carry PermissionsToken rather than the Authorization header. The
        // user's id is read first, while the user's token is still on the client.
        origin.Options.PermissionsToken = (await origin.OAuth.ClientCredentialsAsync()).AccessToken;

        await origin.Permissions.AssignPermissionsToUserAsync(me.Id, [new Permission { Name = "users.read" }, new Permission { Name = "users.write" }]);
        var listed = await origin.Permissions.ListUserPermissionsAsync(me.Id);

        Assert.Equal(["users.read", "users.write"], listed.Select(p => p.Name));
    }

    [Fact]
    public async Task OAuth_CodeExchange_ClientCredentials_Introspection_Revocation_Discovery()
    {
        var origin = NewOrigin();
        var (email, _) = await SignInNewUserAsync(origin);

        // login_hint picks the user signed in above, and state must come back unchanged on the
        // redirect.
        var redirect = await AuthorizeAsync($"client_id={ClientId}&redirect_uri=https://app.test/cb&login_hint={Uri.EscapeDataString(email)}&state=xyz");
        // The redirect URI has to be the same one given to /authorize.
        var tokens = await origin.OAuth.ExchangeCodeAsync(new ExchangeCodeRequest { Code = redirect["code"], RedirectUri = "https://app.test/cb" });
        var service = await origin.OAuth.ClientCredentialsAsync("reports");
        var active = await origin.OAuth.IntrospectAsync(tokens.AccessToken);
        await origin.OAuth.RevokeAsync(tokens.AccessToken, "access_token");
        var revoked = await origin.OAuth.IntrospectAsync(tokens.AccessToken);
        var discovery = await origin.OAuth.GetDiscoveryAsync();

        Assert.Equal("xyz", redirect["state"]);
        Assert.NotNull(tokens.IdToken);
        Assert.Equal("reports", service.Scope);
        Assert.Equal((true, ClientId), (active.Active, active.ClientId));
        Assert.False(revoked.Active);
        Assert.Equal(origin.Options.Authority + "/oauth/token", discovery.TokenEndpoint);
    }

    [Fact]
    public async Task MfaDevices_TotpEnrolment_ChallengeAtSignIn_WebAuthn_Removal_RecoveryCodes()
    {
        var origin = NewOrigin();
        var (email, _) = await SignInNewUserAsync(origin);

        var totp = await origin.Mfa.EnrollTotpAsync();
        // Verifying the code confirms the device. From then on a password sign-in returns a
        // challenge and no access token, as asserted below.
        await origin.Mfa.VerifyTotpAsync(new VerifyTotpRequest { DeviceId = totp.DeviceId, Code = Totp(totp.Secret) });
        var signIn = await origin.Auth.LoginAsync(new LoginRequest { Email = email, Password = Password, ClientId = ClientId });
        // The challenge is answered with a code computed from the same secret.
        var verified = await origin.Mfa.VerifyAsync(signIn.ChallengeId!, Totp(totp.Secret));
        var webAuthn = await origin.Mfa.BeginWebAuthnEnrollmentAsync();
        await origin.Mfa.FinishWebAuthnEnrollmentAsync(new WebAuthnAttestationRequest { ChallengeId = webAuthn.ChallengeId, DeviceName = "Key", AttestationResponse = "attestation" });
        var devices = await origin.Mfa.ListDevicesAsync();
        // Removing the WebAuthn device leaves only the TOTP one, which the later ListDevicesAsync
        // checks.
        await origin.Mfa.RemoveDeviceAsync(devices.Single(d => d.Type == "webauthn").Id);
        var first = await origin.Mfa.GenerateRecoveryCodesAsync();
        var second = await origin.Mfa.GetRecoveryCodesAsync();

        Assert.Equal((true, null), (signIn.MfaRequired, signIn.AccessToken));
        Assert.NotNull(verified.AccessToken);
        Assert.Equal(["totp", "webauthn"], devices.Select(d => d.Type).Order());
        Assert.Equal("totp", Assert.Single(await origin.Mfa.ListDevicesAsync()).Type);
        Assert.Equal(10, first.Codes.Count);
        Assert.Empty(first.Codes.Intersect(second.Codes));
    }

    [Fact]
    public async Task Sessions_ListGet_RevokeOne_RevokeOthers_RevokeAll()
    {
        var origin = NewOrigin();
        var (email, _) = await SignInNewUserAsync(origin);
        // Two more sign-ins make three sessions. The header still carries the first login's token,
        // so that session is the current one.
        for (var i = 0; i < 2; i++)
            await origin.Auth.LoginAsync(new LoginRequest { Email = email, Password = Password, ClientId = ClientId });

        var all = await origin.Sessions.ListAsync();
        var other = all.Items.First(s => !s.IsCurrent);
        var fetched = await origin.Sessions.GetByIdAsync(other.Id);
        await origin.Sessions.RevokeAsync(other.Id);
        var afterOne = await origin.Sessions.ListAsync();
        await origin.Sessions.RevokeAllOthersAsync();
        var afterOthers = await origin.Sessions.ListAsync();
        await origin.Sessions.RevokeAllAsync();
        // RevokeAllAsync also ends the current session, so the client's own token is then refused
        // with 401.
        var afterAll = await Assert.ThrowsAsync<HttpRequestException>(() => origin.Sessions.ListAsync());

        Assert.Equal(3, all.Total);
        Assert.Equal(other.Id, fetched.Id);
        Assert.Equal(2, afterOne.Total);
        Assert.True(Assert.Single(afterOthers.Items).IsCurrent);
        Assert.Equal(HttpStatusCode.Unauthorized, afterAll.StatusCode);
    }

    [Fact]
    public async Task Webhooks_Subscriptions_AndTheDeliveriesOfTheirEvents()
    {
        var origin = NewOrigin();
        await UseAdminTokenAsync(origin);
        var tenantId = NewTenantId();

        // The stand-in's /health answers a POST with 405, so the delivery fails.
        var subscription = await origin.Webhooks.CreateAsync(new CreateWebhookSubscriptionRequest { TenantId = tenantId, Url = BaseUrl + "/health", Events = ["users.create"] });
        // Creating a user in the tenant raises the users.create event the subscription listens
        // for.
        await origin.Users.CreateAsync(new CreateUserRequest { Email = $"{tenantId}@example.com", TenantId = tenantId });
        var listed = await origin.Webhooks.ListAsync(tenantId);
        var deliveries = await origin.Webhooks.ListDeliveriesAsync(tenantId);
        // A replay makes one more delivery attempt, so the count goes to 2.
        var replayed = await origin.Webhooks.ReplayDeliveryAsync(deliveries.Items[0].Id);
        await origin.Webhooks.DeleteAsync(subscription.Id);

        Assert.Equal(subscription.Id, Assert.Single(listed).Id);
        var delivery = Assert.Single(deliveries.Items);
        Assert.Equal(("users.create", "failed", 405), (delivery.EventType, delivery.Status, delivery.ResponseStatusCode));
        Assert.Equal(2, replayed.Attempts);
        Assert.Empty(await origin.Webhooks.ListAsync(tenantId));
    }

    [Fact]
    public async Task Billing_PlansSubscriptionPlanChangeInvoicesAndCancellation()
    {
        var origin = NewOrigin();
        origin.Options.TenantContext.SetScope(TenantScope.PlatformOperator);
        await UseAdminTokenAsync(origin);
        var tenant = await origin.Tenants.CreateAsync(new CreateTenantRequest { Name = "Billed" });

        var plans = await origin.Billing.ListPlansAsync();
        var pro = await origin.Billing.GetPlanAsync("pro");
        // A new tenant starts on the free plan.
        var initial = await origin.Billing.GetSubscriptionAsync(tenant.Id);
        var changed = await origin.Billing.ChangePlanAsync(tenant.Id, "pro");
        var invoices = await origin.Billing.ListInvoicesAsync(tenant.Id, from: DateTime.UtcNow.AddMinutes(-1));
        // The plan change produces exactly one invoice, priced at the pro plan.
        var invoice = await origin.Billing.GetInvoiceAsync(invoices!.Items.Single().Id);
        var future = await origin.Billing.ListInvoicesAsync(tenant.Id, from: DateTime.Now.AddMinutes(5));
        await origin.Billing.CancelSubscriptionAsync(tenant.Id);
        var cancelled = await origin.Billing.GetSubscriptionAsync(tenant.Id);

        Assert.Equal(["free", "pro"], plans!.Select(p => p.Id));
        Assert.Equal(("free", "pro"), (initial!.PlanId, changed!.PlanId));
        Assert.Equal((pro!.PriceUsd, "open"), (invoice!.TotalUsd, invoice.Status));
        Assert.Equal("Pro plan", Assert.Single(invoice.LineItems).Description);
        Assert.Empty(future!.Items);
        Assert.Equal("cancelled", cancelled!.Status);
    }

    [Fact]
    public async Task Audit_SearchesAndExportsTheTenantsEntries()
    {
        var origin = NewOrigin();
        await UseAdminTokenAsync(origin);
        var tenantId = NewTenantId();
        var user = await origin.Users.CreateAsync(new CreateUserRequest { Email = $"{tenantId}@example.com", TenantId = tenantId });
        await origin.Users.UpdateAsync(user.Id, new UpdateUserRequest { DisplayName = "Renamed" });

        // Only the creation and the rename exist in this fresh tenant, and they come back in that
        // order.
        var page = await origin.Audit.SearchAsync(tenantId, from: DateTime.UtcNow.AddMinutes(-1));
        var export = await origin.Audit.ExportAsync(tenantId);

        Assert.Equal(["users.create", "users.update"], page!.Items.Select(e => e.Action));
        Assert.All(page.Items, e => Assert.Equal(user.Id, e.TargetId));
        // Three non-empty lines hold the two entries; the action appears as a comma-separated
        // field.
        Assert.Equal(3, export.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
        Assert.Contains($",users.update,", export);
    }

    [Fact]
    public async Task Tokens_ListRevoke_AndStoreThenRefreshThroughTheTokenManager()
    {
        var origin = NewOrigin();
        var (email, _) = await SignInNewUserAsync(origin);

        var tokens = await origin.Tokens.GetAllAsync();
        // The sign-in issued exactly one refresh token alongside its access token.
        var refresh = tokens.Single(t => t.TokenType == "refresh");
        await origin.Tokens.RevokeAsync(refresh.Id);
        var remaining = await origin.Tokens.GetAllAsync();
        var second = await origin.Auth.LoginAsync(new LoginRequest { Email = email, Password = Password, ClientId = ClientId });
        // Storing the second login's tokens gives the token manager a refresh token for
        // RefreshAsync.
        origin.Tokens.StoreAsync(new AccessTokenResponse { AccessToken = second.AccessToken!, RefreshToken = second.RefreshToken, ExpiresIn = 3600 });
        var refreshed = await origin.Tokens.RefreshAsync();
        using var api = NewApi();
        // Once a refresh token has been used, it introspects as inactive.
        var usedRefreshToken = await api.IntrospectAsync(second.RefreshToken!, ClientId, ClientSecret);

        Assert.Equal(["access", "refresh"], tokens.Select(t => t.TokenType).Order());
        Assert.DoesNotContain(remaining, t => t.Id == refresh.Id);
        Assert.True(refreshed);
        Assert.False(usedRefreshToken.Active);
    }
}
