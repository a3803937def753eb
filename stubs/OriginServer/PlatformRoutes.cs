using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Origin.StandIn;

/// <summary>
/// The platform API under /v1 (camelCase JSON). Every /v1 path but health wants a live bearer
/// token; the users, tenant, MFA, session and token calls act for that token's user. Changes to a
/// tenant's users, settings and plan are written to its audit log and delivered, for real, to the
/// tenant's webhook subscriptions for that action (or "*").
/// </summary>
public sealed partial class OriginStandIn
{
    private static readonly HttpClient WebhookClient = new() { Timeout = TimeSpan.FromSeconds(5) };

    private readonly ConcurrentDictionary<string, Factor> _mfaDevices = new();
    private readonly ConcurrentDictionary<string, Plan> _plans = new();
    private readonly ConcurrentDictionary<string, Subscription> _subscriptions = new();
    private readonly ConcurrentDictionary<string, Invoice> _invoices = new();
    private readonly ConcurrentDictionary<string, Webhook> _webhooks = new();
    private readonly ConcurrentDictionary<string, Delivery> _deliveries = new();

    internal sealed class Plan
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public decimal PriceUsd { get; set; }
        public int MaxUsers { get; set; }
    }

    internal sealed class Subscription
    {
        public string TenantId { get; set; } = string.Empty;
        public string PlanId { get; set; } = "free";
        public string Status { get; set; } = "active";
        public DateTime StartedAt { get; set; } = DateTime.UtcNow;
        public DateTime? CancelledAt { get; set; }
    }

    internal sealed class Invoice
    {
        public string Id { get; set; } = NewId("inv");
        public string TenantId { get; set; } = string.Empty;
        public string Status { get; set; } = "open";
        public decimal TotalUsd { get; set; }
        public DateTime IssuedAt { get; set; } = DateTime.UtcNow;
        public List<object> LineItems { get; set; } = new();
    }

    internal sealed class Webhook
    {
        public string Id { get; set; } = NewId("whk");
        public string TenantId { get; set; } = string.Empty;
        public string Url { get; set; } = string.Empty;
        public List<string> Events { get; set; } = new();
        public bool Active { get; set; } = true;
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        [JsonIgnore] public string? Secret { get; set; }
    }

    internal sealed class Delivery
    {
        public string Id { get; set; } = NewId("dlv");
        public string SubscriptionId { get; set; } = string.Empty;
        public string EventType { get; set; } = string.Empty;
        public string Status { get; set; } = "pending";
        public int? ResponseStatusCode { get; set; }
        public int Attempts { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        [JsonIgnore] public string TenantId { get; set; } = string.Empty;
        [JsonIgnore] public string Payload { get; set; } = string.Empty;
    }

    private void MapPlatform(WebApplication app)
    {
        app.MapGet("/health", () => Results.Text("ok"));
        app.MapGet("/v1/health/status", () =>
        {
            var now = DateTime.UtcNow;
            return Json(new
            {
                Status = "healthy",
                Version = typeof(OriginStandIn).Assembly.GetName().Version?.ToString(),
                Timestamp = now,
                Components = new Dictionary<string, object>
                {
                    ["users"] = new { Status = "healthy", Message = $"{_users.Count} users", LatencyMs = 0, CheckedAt = now },
                    ["tokens"] = new { Status = "healthy", Message = $"{_tokens.Values.Count(t => FindToken(t.Value) != null)} live tokens", LatencyMs = 0, CheckedAt = now },
                },
            });
        });
        app.MapPost("/v1/mfa/challenges/{id}/verify", async (string id, HttpRequest request) =>
        {
            var p = await ReadParamsAsync(request);
            if (!_grants.TryGetValue(id, out var challenge) || challenge.Kind != "challenge" || challenge.Expired) return Error(404, "not_found", "unknown challenge");
            var device = _mfaDevices.Values.FirstOrDefault(d => d.UserId == challenge.UserId && d.Active && TotpMatches(d.Secret, Str(p, "code")));
            if (device == null || !_grants.TryRemove(id, out _)) return Error(400, "invalid_code", "wrong code");
            device.LastUsedAt = DateTime.UtcNow;
            return Json(Issue(request, challenge.ClientId!, _users[challenge.UserId!], null));
        });

        var permissions = app.MapGroup("/v1.0/security/permissions/users/{userId}").AddEndpointFilter(RequireBearer);
        permissions.MapPost("", async (string userId, HttpRequest request) =>
        {
            if (!_users.TryGetValue(userId, out var user)) return Error(404, "not_found", "unknown user");
            var p = await ReadParamsAsync(request);
            foreach (var name in p["permissions"]?.AsArray().Select(x => Str(x as JsonObject, "name")).OfType<string>() ?? [])
                if (!user.Permissions.Contains(name)) user.Permissions.Add(name);
            return Results.NoContent();
        });
        permissions.MapGet("", (string userId) => _users.TryGetValue(userId, out var user)
            ? Json(user.Permissions.Select(name => new { Name = name }))
            : Error(404, "not_found", "unknown user"));

        var v1 = app.MapGroup("/v1").AddEndpointFilter(RequireBearer);
        MapUsersAndTenants(v1);
        MapMfaSessionsAndTokens(v1);
        MapWebhooksBillingAndAudit(v1);
    }

    private async ValueTask<object?> RequireBearer(EndpointFilterInvocationContext context, EndpointFilterDelegate next)
        => BearerToken(context.HttpContext.Request) == null ? Error(401, "invalid_token", "a live bearer token is required") : await next(context);

    private void MapUsersAndTenants(RouteGroupBuilder v1)
    {
        v1.MapGet("/users/me", (HttpRequest request) => BearerUser(request) is { } user ? Json(user) : Error(404, "not_found", "the token has no user"));
        v1.MapGet("/users/search", (string tenantId, string q) => Json(_users.Values.Where(u => u.TenantId == tenantId
            && (u.Email.Contains(q, StringComparison.OrdinalIgnoreCase) || u.DisplayName?.Contains(q, StringComparison.OrdinalIgnoreCase) == true))));
        v1.MapGet("/users", (string tenantId, string? status, HttpRequest request)
            => Json(Page(_users.Values.Where(u => u.TenantId == tenantId && (status == null || u.Status == status)).OrderBy(u => u.CreatedAt), request)));
        v1.MapGet("/users/{id}", (string id) => _users.TryGetValue(id, out var user) ? Json(user) : Error(404, "not_found", "unknown user"));
        v1.MapPost("/users", async (HttpRequest request) =>
        {
            var p = await ReadParamsAsync(request);
            if (Str(p, "email") is not { } email) return Error(400, "invalid_request", "email is required");
            if (FindUser(email) != null) return Error(409, "user_exists", "a user with this email exists");
            var user = AddUser(new User { Email = email, DisplayName = Str(p, "displayName"), PhoneNumber = Str(p, "phoneNumber"), TenantId = Str(p, "tenantId"), Password = Str(p, "password") });
            await RecordAsync(request, user.TenantId, "users.create", user.Id);
            return Json(user, 201);
        });
        v1.MapPatch("/users/{id}", async (string id, HttpRequest request) =>
        {
            if (!_users.TryGetValue(id, out var user)) return Error(404, "not_found", "unknown user");
            var p = await ReadParamsAsync(request);
            user.DisplayName = Str(p, "displayName") ?? user.DisplayName;
            user.PhoneNumber = Str(p, "phoneNumber") ?? user.PhoneNumber;
            user.CustomFields = p["customFields"]?.DeepClone() as JsonObject ?? user.CustomFields;
            user.UpdatedAt = DateTime.UtcNow;
            await RecordAsync(request, user.TenantId, "users.update", user.Id);
            return Json(user);
        });
        v1.MapDelete("/users/{id}", async (string id, HttpRequest request) =>
        {
            if (!_users.TryRemove(id, out var user)) return Error(404, "not_found", "unknown user");
            await RecordAsync(request, user.TenantId, "users.delete", user.Id);
            return Results.NoContent();
        });

        v1.MapGet("/tenants/me", (HttpRequest request) => BearerUser(request)?.TenantId is { } id && _tenants.TryGetValue(id, out var tenant)
            ? Json(tenant) : Error(404, "not_found", "the token's user has no tenant"));
        v1.MapGet("/tenants/{id}", (string id) => _tenants.TryGetValue(id, out var tenant) ? Json(tenant) : Error(404, "not_found", "unknown tenant"));
        v1.MapGet("/tenants", (string? status, HttpRequest request)
            => Json(Page(_tenants.Values.Where(t => status == null || t.Status == status).OrderBy(t => t.CreatedAt), request)));
        v1.MapPost("/tenants", async (HttpRequest request) =>
        {
            var p = await ReadParamsAsync(request);
            if (Str(p, "name") is not { } name) return Error(400, "invalid_request", "name is required");
            var tenant = new Tenant { Name = name, ContactEmail = Str(p, "contactEmail"), Domain = Str(p, "domain") };
            tenant.TenantSettings["tenantId"] = tenant.Id;
            _tenants[tenant.Id] = tenant;
            _subscriptions[tenant.Id] = new Subscription { TenantId = tenant.Id };
            await RecordAsync(request, tenant.Id, "tenants.create", tenant.Id);
            return Json(tenant, 201);
        });
        v1.MapPatch("/tenants/{id}", async (string id, HttpRequest request) =>
        {
            if (!_tenants.TryGetValue(id, out var tenant)) return Error(404, "not_found", "unknown tenant");
            var p = await ReadParamsAsync(request);
            tenant.Name = Str(p, "name") ?? tenant.Name;
            tenant.ContactEmail = Str(p, "contactEmail") ?? tenant.ContactEmail;
            tenant.Domain = Str(p, "domain") ?? tenant.Domain;
            tenant.Settings = p["settings"]?.DeepClone() as JsonObject ?? tenant.Settings;
            await RecordAsync(request, id, "tenants.update", id);
            return Json(tenant);
        });
        v1.MapDelete("/tenants/{id}", async (string id, HttpRequest request) =>
        {
            if (!_tenants.TryGetValue(id, out var tenant)) return Error(404, "not_found", "unknown tenant");
            tenant.Status = "archived";
            await RecordAsync(request, id, "tenants.archive", id);
            return Results.NoContent();
        });
        v1.MapGet("/tenants/{id}/settings", (string id) => _tenants.TryGetValue(id, out var tenant) ? Json(tenant.TenantSettings) : Error(404, "not_found", "unknown tenant"));
        v1.MapPatch("/tenants/{id}/settings", async (string id, HttpRequest request) =>
        {
            if (!_tenants.TryGetValue(id, out var tenant)) return Error(404, "not_found", "unknown tenant");
            foreach (var (name, value) in await ReadParamsAsync(request))
                if (value != null && name != "tenantId") tenant.TenantSettings[name] = value.DeepClone();
            await RecordAsync(request, id, "tenants.updateSettings", id);
            return Json(tenant.TenantSettings);
        });
    }

    private void MapMfaSessionsAndTokens(RouteGroupBuilder v1)
    {
        v1.MapGet("/mfa/devices", (HttpRequest request) => Json(_mfaDevices.Values.Where(d => d.UserId == BearerUser(request)?.Id && d.Active)));
        v1.MapPost("/mfa/devices/totp", (HttpRequest request) =>
        {
            if (BearerUser(request) is not { } user) return Error(404, "not_found", "the token has no user");
            var device = new Factor { Type = "totp", Name = "Authenticator app", UserId = user.Id, Secret = RandomNumberGenerator.GetBytes(20) };
            _mfaDevices[device.Id] = device;
            var secret = Base32(device.Secret);
            return Json(new { DeviceId = device.Id, Secret = secret, QrCodeUri = $"otpauth://totp/Origin:{user.Email}?secret={secret}&issuer=Origin" });
        });
        v1.MapPost("/mfa/devices/totp/verify", async (HttpRequest request) =>
        {
            var p = await ReadParamsAsync(request);
            if (Str(p, "deviceId") is not { } id || !_mfaDevices.TryGetValue(id, out var device) || device.UserId != BearerUser(request)?.Id) return Error(404, "not_found", "unknown device");
            if (!TotpMatches(device.Secret, Str(p, "code"))) return Error(400, "invalid_code", "wrong code");
            device.Active = true;
            device.EnrolledAt = DateTime.UtcNow;
            return Results.NoContent();
        });
        v1.MapPost("/mfa/devices/webauthn/begin", (HttpRequest request) =>
        {
            if (BearerUser(request) is not { } user) return Error(404, "not_found", "the token has no user");
            var challengeId = NewId("wac");
            var challenge = NewSecret();
            _grants[challengeId] = new Grant { Kind = "webauthn", UserId = user.Id, Code = challenge, ExpiresAt = DateTime.UtcNow.AddMinutes(5) };
            return Json(new
            {
                ChallengeId = challengeId,
                Challenge = challenge,
                PublicKey = new
                {
                    Challenge = challenge, Rp = new { Name = "Origin", Id = request.Host.Host }, User = new { Id = user.Id, Name = user.Email, DisplayName = user.DisplayName ?? user.Email },
                    PubKeyCredParams = new[] { new { Type = "public-key", Alg = -7 }, new { Type = "public-key", Alg = -257 } }, Timeout = 60000,
                },
            });
        });
        // The attestation is not checked: it comes from an authenticator device, which the stand-in can't be.
        v1.MapPost("/mfa/devices/webauthn/finish", async (HttpRequest request) =>
        {
            var p = await ReadParamsAsync(request);
            var user = BearerUser(request);
            if (TakeGrant(Str(p, "challengeId"), "webauthn", null, g => g.UserId == user?.Id) == null) return Error(404, "not_found", "unknown or expired challenge");
            if (Str(p, "attestationResponse") == null) return Error(400, "invalid_request", "attestationResponse is required");
            var device = new Factor { Type = "webauthn", Name = Str(p, "deviceName") ?? "Passkey", UserId = user!.Id, Active = true };
            _mfaDevices[device.Id] = device;
            return Results.NoContent();
        });
        v1.MapDelete("/mfa/devices/{id}", (string id, HttpRequest request) =>
            _mfaDevices.TryGetValue(id, out var device) && device.UserId == BearerUser(request)?.Id && _mfaDevices.TryRemove(id, out _)
                ? Results.NoContent() : Error(404, "not_found", "unknown device"));
        v1.MapPost("/mfa/recovery-codes", (HttpRequest request) =>
        {
            if (BearerUser(request) is not { } user) return Error(404, "not_found", "the token has no user");
            user.RecoveryCodes.Clear();
            user.RecoveryCodes.AddRange(Enumerable.Range(0, 10).Select(_ => NewCode() + NewCode()));
            return Json(new { Codes = user.RecoveryCodes, GeneratedAt = DateTime.UtcNow });
        });

        object View(Session s, HttpRequest request) => new { s.Id, s.UserId, s.IpAddress, s.UserAgent, IsCurrent = s.Id == BearerToken(request)?.SessionId, s.CreatedAt, s.LastActiveAt };
        IEnumerable<Session> Mine(HttpRequest request) => _sessions.Values.Where(s => s.UserId == BearerUser(request)?.Id).OrderBy(s => s.CreatedAt);
        v1.MapGet("/sessions", (HttpRequest request) => Json(new { Data = Page(Mine(request).Select(s => View(s, request)), request) }));
        v1.MapGet("/sessions/{id}", (string id, HttpRequest request) => Mine(request).FirstOrDefault(s => s.Id == id) is { } session
            ? Json(new { Data = View(session, request) }) : Error(404, "not_found", "unknown session"));
        v1.MapDelete("/sessions/others", (HttpRequest request) => RemoveSessions(Mine(request).Where(s => s.Id != BearerToken(request)?.SessionId)));
        v1.MapDelete("/sessions", (HttpRequest request) => RemoveSessions(Mine(request)));
        v1.MapDelete("/sessions/{id}", (string id, HttpRequest request) => Mine(request).Any(s => s.Id == id)
            ? RemoveSessions(Mine(request).Where(s => s.Id == id)) : Error(404, "not_found", "unknown session"));

        IEnumerable<Token> Tokens(HttpRequest request) => BearerToken(request) is { } bearer
            ? _tokens.Values.Where(t => FindToken(t.Value) != null && (bearer.UserId != null ? t.UserId == bearer.UserId : t.ClientId == bearer.ClientId))
            : [];
        v1.MapGet("/tokens", (HttpRequest request) => Json(Tokens(request).OrderBy(t => t.CreatedAt)));
        v1.MapDelete("/tokens/{id}", (string id, HttpRequest request) =>
        {
            if (Tokens(request).FirstOrDefault(t => t.Id == id) is not { } token) return Error(404, "not_found", "unknown token");
            token.Revoked = true;
            return Results.NoContent();
        });
    }

    private IResult RemoveSessions(IEnumerable<Session> sessions)
    {
        foreach (var session in sessions.ToList()) _sessions.TryRemove(session.Id, out _);
        return Results.NoContent();
    }

    private void MapWebhooksBillingAndAudit(RouteGroupBuilder v1)
    {
        v1.MapGet("/webhooks/subscriptions", (string tenantId) => Json(_webhooks.Values.Where(w => w.TenantId == tenantId).OrderBy(w => w.CreatedAt)));
        v1.MapPost("/webhooks/subscriptions", async (HttpRequest request) =>
        {
            var p = await ReadParamsAsync(request);
            if (Str(p, "tenantId") is not { } tenantId || !Uri.TryCreate(Str(p, "url"), UriKind.Absolute, out var url)) return Error(400, "invalid_request", "tenantId and an absolute url are required");
            var webhook = new Webhook { TenantId = tenantId, Url = url.ToString(), Events = p["events"]?.AsArray().Select(e => e!.ToString()).ToList() ?? ["*"], Secret = Str(p, "secret") };
            _webhooks[webhook.Id] = webhook;
            return Json(webhook, 201);
        });
        v1.MapDelete("/webhooks/subscriptions/{id}", (string id) => _webhooks.TryRemove(id, out _) ? Results.NoContent() : Error(404, "not_found", "unknown subscription"));
        v1.MapGet("/webhooks/deliveries", (string tenantId, string? status, HttpRequest request)
            => Json(Page(_deliveries.Values.Where(d => d.TenantId == tenantId && (status == null || d.Status == status)).OrderBy(d => d.CreatedAt), request)));
        v1.MapPost("/webhooks/deliveries/{id}/replay", async (string id) =>
        {
            if (!_deliveries.TryGetValue(id, out var delivery)) return Error(404, "not_found", "unknown delivery");
            await DeliverAsync(delivery);
            return Json(delivery);
        });

        v1.MapGet("/billing/plans", () => Json(_plans.Values.OrderBy(p => p.PriceUsd)));
        v1.MapGet("/billing/plans/{id}", (string id) => _plans.TryGetValue(id, out var plan) ? Json(plan) : Error(404, "not_found", "unknown plan"));
        v1.MapGet("/billing/subscriptions/{tenantId}", (string tenantId) => _subscriptions.TryGetValue(tenantId, out var subscription)
            ? Json(subscription) : Error(404, "not_found", "the tenant has no subscription"));
        v1.MapPost("/billing/subscriptions/{tenantId}/change-plan", async (string tenantId, HttpRequest request) =>
        {
            var p = await ReadParamsAsync(request);
            if (!_subscriptions.TryGetValue(tenantId, out var subscription)) return Error(404, "not_found", "the tenant has no subscription");
            if (Str(p, "planId") is not { } planId || !_plans.TryGetValue(planId, out var plan)) return Error(404, "not_found", "unknown plan");
            subscription.PlanId = plan.Id;
            subscription.Status = "active";
            subscription.CancelledAt = null;
            // The invoice stays open: no payment is taken.
            var invoice = new Invoice { TenantId = tenantId, TotalUsd = plan.PriceUsd };
            invoice.LineItems.Add(new { Description = $"{plan.Name} plan", Quantity = 1, UnitPriceUsd = plan.PriceUsd, TotalUsd = plan.PriceUsd });
            _invoices[invoice.Id] = invoice;
            await RecordAsync(request, tenantId, "billing.changePlan", plan.Id);
            return Json(subscription);
        });
        v1.MapDelete("/billing/subscriptions/{tenantId}", async (string tenantId, HttpRequest request) =>
        {
            if (!_subscriptions.TryGetValue(tenantId, out var subscription)) return Error(404, "not_found", "the tenant has no subscription");
            subscription.Status = "cancelled";
            subscription.CancelledAt = DateTime.UtcNow;
            await RecordAsync(request, tenantId, "billing.cancel", tenantId);
            return Results.NoContent();
        });
        v1.MapGet("/billing/invoices", (string tenantId, HttpRequest request)
            => Json(Page(_invoices.Values.Where(i => i.TenantId == tenantId && InRange(i.IssuedAt, request)).OrderBy(i => i.IssuedAt), request)));
        v1.MapGet("/billing/invoices/{id}", (string id) => _invoices.TryGetValue(id, out var invoice) ? Json(invoice) : Error(404, "not_found", "unknown invoice"));

        IEnumerable<AuditEntry> Entries(string tenantId, HttpRequest request)
            => _audit.Values.Where(e => e.TenantId == tenantId && InRange(e.Timestamp, request)).OrderBy(e => e.Timestamp);
        v1.MapGet("/audit/entries", (string tenantId, HttpRequest request) => Json(Page(Entries(tenantId, request), request)));
        v1.MapGet("/audit/export", (string tenantId, HttpRequest request) => Results.Text(
            "id,timestamp,action,actorId,targetId\n" + string.Concat(Entries(tenantId, request).Select(e => $"{e.Id},{e.Timestamp:o},{e.Action},{e.ActorId},{e.TargetId}\n")),
            "text/csv"));
    }

    /// <summary>Writes an audit entry for the tenant and delivers the event to its webhook subscriptions.</summary>
    private async Task RecordAsync(HttpRequest request, string? tenantId, string action, string targetId)
    {
        if (tenantId == null) return;
        var bearer = BearerToken(request);
        var entry = new AuditEntry { TenantId = tenantId, Action = action, ActorId = bearer?.UserId ?? bearer?.ClientId, TargetId = targetId };
        _audit[entry.Id] = entry;
        foreach (var webhook in _webhooks.Values.Where(w => w.TenantId == tenantId && w.Active && (w.Events.Contains(action) || w.Events.Contains("*"))))
        {
            var payload = JsonSerializer.Serialize(new { Id = entry.Id, Type = action, TenantId = tenantId, TargetId = targetId, CreatedAt = entry.Timestamp }, Camel);
            var delivery = new Delivery { SubscriptionId = webhook.Id, TenantId = tenantId, EventType = action, Payload = payload };
            _deliveries[delivery.Id] = delivery;
            await DeliverAsync(delivery);
        }
    }

    private async Task DeliverAsync(Delivery delivery)
    {
        delivery.Attempts++;
        delivery.Status = "failed";
        delivery.ResponseStatusCode = null;
        if (!_webhooks.TryGetValue(delivery.SubscriptionId, out var webhook)) return;
        using var content = new StringContent(delivery.Payload, Encoding.UTF8, "application/json");
        if (webhook.Secret != null)
            content.Headers.Add("X-Origin-Signature", Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(webhook.Secret), Encoding.UTF8.GetBytes(delivery.Payload))).ToLowerInvariant());
        try
        {
            using var response = await WebhookClient.PostAsync(webhook.Url, content);
            delivery.ResponseStatusCode = (int)response.StatusCode;
            delivery.Status = response.IsSuccessStatusCode ? "delivered" : "failed";
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        {
            Console.WriteLine($"[webhooks] delivery {delivery.Id} to {webhook.Url} failed: {e.Message}");
        }
    }
}
