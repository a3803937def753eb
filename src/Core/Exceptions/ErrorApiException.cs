using System.Net;

namespace Origin.Client.Core.Exceptions;

/// <summary>
/// Thrown when the authentication API answers with a non-success status.
/// </summary>
public class ErrorApiException : Exception
{
    public ErrorApiException(HttpStatusCode statusCode, string? error, string? errorDescription)
        : base($"{(int)statusCode} {error}: {errorDescription}")
    {
        StatusCode = statusCode;
        Error = error;
        ErrorDescription = errorDescription;
    }

    /// <summary>The HTTP status the server answered with.</summary>
    public HttpStatusCode StatusCode { get; }

    /// <summary>The error code from the response body, or the raw body when it held none.</summary>
    public string? Error { get; }

    public string? ErrorDescription { get; }
}
