/*
 * Calls the MFA endpoints of the Origin API: listing and removing devices, TOTP and WebAuthn
 * enrollment, challenge verification and recovery codes. Every method builds an absolute URL from
 * the configured BaseUrl, sends or reads JSON through the shared HttpClient, and throws
 * HttpRequestException from EnsureSuccessStatusCode on a non-success status. Each enrollment takes
 * two calls: begin, then verify or finish. The request types carry the DeviceId and ChallengeId
 * that the first responses return. The classes at the end are the request and response bodies.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Origin.Client.Configuration;

namespace Origin.Client.Mfa;

/// <summary>
/// Client for managing multi-factor authentication (MFA) devices and challenges.
/// </summary>
public class MfaClient
{
    private readonly HttpClient _http;
    private readonly OriginClientOptions _options;

    /// <summary>
    /// Null arguments fail at construction, so later calls dereference both fields without further
    /// checks.
    /// </summary>
    public MfaClient(HttpClient http, OriginClientOptions options)
    {
        _http = http ?? throw new ArgumentNullException(nameof(http));
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    /// <summary>
    /// Lists all MFA devices enrolled for the current user.
    /// </summary>
    public async Task<List<MfaDeviceResponse>> ListDevicesAsync(CancellationToken cancellationToken = default)
    {
        var response = await _http.GetAsync($"{_options.BaseUrl}/v1/mfa/devices", cancellationToken);
        response.EnsureSuccessStatusCode();
        var result = await response.Content.ReadFromJsonAsync<List<MfaDeviceResponse>>(cancellationToken);
        // When the body is JSON null, the caller gets an empty list instead of null. The
        // single-object methods below throw in that case instead.
        return result ?? new List<MfaDeviceResponse>();
    }

    /// <summary>
    /// Enrolls a new TOTP authenticator device.
    /// </summary>
    public async Task<TotpEnrollmentResponse> EnrollTotpAsync(CancellationToken cancellationToken = default)
    {
        // The empty anonymous object is sent as the JSON body {}, so the POST carries a body even
        // though the caller supplies nothing.
        var response = await _http.PostAsJsonAsync($"{_options.BaseUrl}/v1/mfa/devices/totp", new { }, cancellationToken);
        response.EnsureSuccessStatusCode();
        var result = await response.Content.ReadFromJsonAsync<TotpEnrollmentResponse>(cancellationToken);
        if (result is null)
            throw new InvalidOperationException("TOTP enrollment response was null.");
        return result;
    }

    /// <summary>
    /// Verifies a TOTP enrollment code.
    /// </summary>
    public async Task VerifyTotpAsync(
        VerifyTotpRequest request,
        CancellationToken cancellationToken = default)
    {
        var response = await _http.PostAsJsonAsync($"{_options.BaseUrl}/v1/mfa/devices/totp/verify", request, cancellationToken);
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Initiates an MFA challenge verification (e.g. submit SMS/email code or TOTP code).
    /// </summary>
    public async Task<VerifyChallengeResponse> VerifyAsync(
        string challengeId,
        string code,
        CancellationToken cancellationToken = default)
    {
        // IsNullOrEmpty rejects null and empty strings, but a whitespace-only value passes through
        // to the request.
        if (string.IsNullOrEmpty(challengeId))
            throw new ArgumentException("Challenge ID is required.", nameof(challengeId));
        if (string.IsNullOrEmpty(code))
            throw new ArgumentException("Verification code is required.", nameof(code));

        // EscapeDataString keeps the identifier inside one path segment, so an id such as a/b
        // becomes a%2Fb rather than adding a segment. The body is serialized with the web defaults
        // of the JSON extensions, so the anonymous member goes out as a camelCase code property.
        var response = await _http.PostAsJsonAsync(
            $"{_options.BaseUrl}/v1/mfa/challenges/{Uri.EscapeDataString(challengeId)}/verify",
            new { code },
            cancellationToken);
        response.EnsureSuccessStatusCode();
        var result = await response.Content.ReadFromJsonAsync<VerifyChallengeResponse>(cancellationToken);
        if (result is null)
            throw new InvalidOperationException("MFA verify response was null.");
        return result;
    }

    /// <summary>
    /// Begins WebAuthn/passkey enrollment, returning the challenge and public key options
    /// to be passed to the browser's <c>navigator.credentials.create()</c>.
    /// </summary>
    public async Task<WebAuthnChallengeResponse> BeginWebAuthnEnrollmentAsync(
        CancellationToken cancellationToken = default)
    {
        // The PublicKey of the response is typed as object, so System.Text.Json fills it with a
        // JsonElement. The creation options are handed on without being mapped to a fixed shape.
        var response = await _http.PostAsJsonAsync(
            $"{_options.BaseUrl}/v1/mfa/devices/webauthn/begin",
            new { },
            cancellationToken);
        response.EnsureSuccessStatusCode();
        var result = await response.Content.ReadFromJsonAsync<WebAuthnChallengeResponse>(cancellationToken);
        if (result is null)
            throw new InvalidOperationException("WebAuthn enrollment response was null.");
        return result;
    }

    /// <summary>
    /// Completes WebAuthn enrollment by submitting the attestation response
    /// produced by the browser's <c>navigator.credentials.create()</c>.
    /// </summary>
    public async Task FinishWebAuthnEnrollmentAsync(
        WebAuthnAttestationRequest request,
        CancellationToken cancellationToken = default)
    {
        var response = await _http.PostAsJsonAsync(
            $"{_options.BaseUrl}/v1/mfa/devices/webauthn/finish",
            request,
            cancellationToken);
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Removes an enrolled MFA device.
    /// </summary>
    public async Task RemoveDeviceAsync(
        string deviceId,
        CancellationToken cancellationToken = default)
    {
        // A successful DELETE has nothing to read back; the response body is ignored.
        var response = await _http.DeleteAsync(
            $"{_options.BaseUrl}/v1/mfa/devices/{deviceId}",
            cancellationToken);
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Generates a new set of MFA recovery codes.
    /// </summary>
    public async Task<RecoveryCodesResponse> GenerateRecoveryCodesAsync(
        CancellationToken cancellationToken = default)
    {
        // Posts an empty JSON object. The Codes list and GeneratedAt timestamp come straight from
        // the response.
        var response = await _http.PostAsJsonAsync(
            $"{_options.BaseUrl}/v1/mfa/recovery-codes",
            new { },
            cancellationToken);
        response.EnsureSuccessStatusCode();
        var result = await response.Content.ReadFromJsonAsync<RecoveryCodesResponse>(cancellationToken);
        if (result is null)
            throw new InvalidOperationException("Recovery codes response was null.");
        return result;
    }

    /// <summary>
    /// Gets MFA recovery codes by generating a new set.
    /// </summary>
    public Task<RecoveryCodesResponse> GetRecoveryCodesAsync(
        CancellationToken cancellationToken = default)
    {
        // Delegates to GenerateRecoveryCodesAsync, so reading the codes issues the same POST and
        // returns a newly generated set rather than fetching an existing one.
        return GenerateRecoveryCodesAsync(cancellationToken);
    }
}

#region Response Models

/// <summary>
/// Request body for VerifyTotpAsync, pairing the DeviceId returned by EnrollTotpAsync with a code
/// from the authenticator.
/// </summary>
public class VerifyTotpRequest
{
    public string DeviceId { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
}

public class MfaDeviceResponse
{
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// MFA method type.
    /// </summary>
    public string Type { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;
    public DateTime EnrolledAt { get; set; }
    public DateTime? LastUsedAt { get; set; }
}

/// <summary>
/// Returned by EnrollTotpAsync. Secret and QrCodeUri describe the new TOTP device, and DeviceId
/// identifies that device in the later verify request.
/// </summary>
public class TotpEnrollmentResponse
{
    public string DeviceId { get; set; } = string.Empty;
    public string Secret { get; set; } = string.Empty;
    public string QrCodeUri { get; set; } = string.Empty;
}

public class WebAuthnChallengeResponse
{
    public string ChallengeId { get; set; } = string.Empty;
    public string Challenge { get; set; } = string.Empty;

    /// <summary>
    /// WebAuthn public key creation options.
    /// </summary>
    public object PublicKey { get; set; } = new { };
}

/// <summary>
/// Body for FinishWebAuthnEnrollmentAsync. ChallengeId ties it to the begin call, and
/// AttestationResponse carries the browser result as a string.
/// </summary>
public class WebAuthnAttestationRequest
{
    public string? DeviceName { get; set; }
    public string ChallengeId { get; set; } = string.Empty;

    /// <summary>
    /// Attestation response from <c>navigator.credentials.create()</c>.
    /// </summary>
    public string AttestationResponse { get; set; } = string.Empty;
}

public class RecoveryCodesResponse
{
    public List<string> Codes { get; set; } = new();
    public DateTime GeneratedAt { get; set; }
}

/// <summary>
/// Result of VerifyAsync. The token fields are nullable, so a response without them deserializes
/// with nulls and ExpiresIn left at 0.
/// </summary>
public class VerifyChallengeResponse
{
    public string? AccessToken { get; set; }
    public string? RefreshToken { get; set; }
    public int ExpiresIn { get; set; }
    public string? TokenType { get; set; }
}

#endregion
