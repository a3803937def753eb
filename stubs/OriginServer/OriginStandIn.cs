// Stand-in for the Origin server: the platform API, its authorization server and the push service.
// The real server is a sign-in service that can't be had here; this one keeps everything in memory,
// answers the paths the Origin.Client library calls and computes each answer from the request and
// its stores. Email, SMS and push messages are not sent: they land in Outbox and on the console.
// Billing is a stand-in too: it holds two plans and never takes a payment.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Origin.StandIn;

public sealed partial class OriginStandIn : IAsyncDisposable
{
    private static readonly JsonSerializerOptions Camel = new(JsonSerializerDefaults.Web) { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
    private static readonly JsonSerializerOptions Snake = new(Camel) { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };

    private readonly WebApplication _app;
    private readonly RSA _signingKey = RSA.Create(2048);
    private readonly string _keyId = NewId("key");

    private readonly ConcurrentDictionary<string, User> _users = new();
    private readonly ConcurrentDictionary<string, Token> _tokens = new();
    private readonly ConcurrentDictionary<string, Session> _sessions = new();
    private readonly ConcurrentDictionary<string, string> _clientSecrets = new();
    private readonly ConcurrentDictionary<string, Grant> _grants = new();
    private readonly ConcurrentDictionary<string, Approval> _approvals = new();
    private readonly ConcurrentDictionary<string, Tenant> _tenants = new();
    private readonly ConcurrentDictionary<string, AuditEntry> _audit = new();

    /// <summary>What the stand-in would have sent by email, SMS or push, newest last.</summary>
    public ConcurrentQueue<OutboxMessage> Outbox { get; } = new();

    /// <summary>The address the stand-in listens on, e.g. http://127.0.0.1:5080.</summary>
    public Uri Address => new(_app.Urls.First());

    private OriginStandIn(WebApplication app)
    {
        _app = app;
        _plans["free"] = new Plan { Id = "free", Name = "Free", PriceUsd = 0m, MaxUsers = 5 };
        _plans["pro"] = new Plan { Id = "pro", Name = "Pro", PriceUsd = 49m, MaxUsers = 100 };
        MapAuthentication(app);
        MapPlatform(app);
        MapPush(app);
    }

    /// <summary>Starts the stand-in in-process on 127.0.0.1 at the given port, or a free one.</summary>
    public static async Task<OriginStandIn> StartAsync(int port = 0)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var server = new OriginStandIn(builder.Build());
        await server._app.StartAsync();
        return server;
    }

    public static Task Main(string[] args)
    {
        var builder = WebApplication.CreateSlimBuilder(args);
        var server = new OriginStandIn(builder.Build());
        server._app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"Origin stand-in listening on {server.Address}"));
        return server._app.RunAsync();
    }

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();

    // ------------------------------------------------------------------
    // Helpers
    // ------------------------------------------------------------------

    private static string NewId(string prefix) => prefix + "_" + Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();

    private static string NewSecret() => Base64Url(RandomNumberGenerator.GetBytes(32));

    private static string NewCode() => RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");

    private static string Base64Url(byte[] bytes) => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private static byte[] FromBase64Url(string text)
    {
        var s = text.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
    }

    private static IResult Json(object? value, int status = 200) => Results.Json(value, Camel, statusCode: status);

    private static IResult SnakeJson(object? value, int status = 200) => Results.Json(value, Snake, statusCode: status);

    private static IResult Error(int status, string error, string? description = null)
        => Results.Json(new Dictionary<string, string?> { ["error"] = error, ["error_description"] = description }, statusCode: status);

    private static string? Str(JsonObject? body, string name) => body?[name]?.ToString() is { Length: > 0 } s ? s : null;

    /// <summary>The parameters of a form or a JSON body, as one JSON object.</summary>
    private static async Task<JsonObject> ReadParamsAsync(HttpRequest request)
    {
        if (request.HasFormContentType)
        {
            var form = await request.ReadFormAsync();
            return new JsonObject(form.Select(f => KeyValuePair.Create(f.Key, (JsonNode?)JsonValue.Create(f.Value.ToString()))));
        }

        return request.ContentLength == 0 ? new JsonObject() : await JsonSerializer.DeserializeAsync<JsonObject>(request.Body, Camel) ?? new JsonObject();
    }

    private void Send(string channel, string to, string text)
    {
        Outbox.Enqueue(new OutboxMessage(channel, to, text, DateTime.UtcNow));
        Console.WriteLine($"[outbox] {channel} to {to}: {text}");
    }

    private static object Page<T>(IEnumerable<T> items, HttpRequest request)
    {
        var all = items.ToList();
        var page = Math.Max(1, int.TryParse(request.Query["page"], out var p) ? p : 1);
        var pageSize = Math.Clamp(int.TryParse(request.Query["pageSize"], out var s) ? s : 20, 1, 100);
        var slice = all.Skip((page - 1) * pageSize).Take(pageSize).ToList();
        return new { Items = slice, Total = all.Count, Page = page, PageSize = pageSize, HasMore = page * pageSize < all.Count };
    }

    /// <summary>True when the time lies within the from/to bounds of the query, if any.</summary>
    private static bool InRange(DateTime time, HttpRequest request, string fromName = "from", string toName = "to")
        => (!DateTime.TryParse(request.Query[fromName], null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var from) || time >= from)
           && (!DateTime.TryParse(request.Query[toName], null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var to) || time <= to);

    /// <summary>RFC 6238 time-based one-time password (SHA-1, 6 digits, 30 s steps), for the given step offset.</summary>
    private static string Totp(byte[] secret, int stepOffset = 0)
    {
        var counter = BitConverter.GetBytes(DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30 + stepOffset);
        if (BitConverter.IsLittleEndian) Array.Reverse(counter);
        var hash = HMACSHA1.HashData(secret, counter);
        var offset = hash[^1] & 0x0f;
        var binary = ((hash[offset] & 0x7f) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
        return (binary % 1_000_000).ToString("D6");
    }

    private static bool TotpMatches(byte[] secret, string? code) => code != null && new[] { -1, 0, 1 }.Any(step => Totp(secret, step) == code);

    private static string Base32(byte[] data)
    {
        const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
        var bits = string.Concat(data.Select(b => Convert.ToString(b, 2).PadLeft(8, '0')));
        return string.Concat(Enumerable.Range(0, (bits.Length + 4) / 5).Select(i => alphabet[Convert.ToInt32(bits.Substring(i * 5, Math.Min(5, bits.Length - i * 5)).PadRight(5, '0'), 2)]));
    }

    private string SignJwt(Dictionary<string, object?> claims)
    {
        var header = Base64Url(JsonSerializer.SerializeToUtf8Bytes(new { alg = "RS256", typ = "JWT", kid = _keyId }));
        var payload = Base64Url(JsonSerializer.SerializeToUtf8Bytes(claims.Where(c => c.Value != null).ToDictionary()));
        var signature = _signingKey.SignData(Encoding.ASCII.GetBytes(header + "." + payload), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return header + "." + payload + "." + Base64Url(signature);
    }
}
