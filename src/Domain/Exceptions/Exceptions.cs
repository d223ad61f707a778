using System.Net;

using Renrelia.Hostpanel.Plugins.Braintree.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain.Exceptions;

/// <summary>
/// Braintree could not be reached, or answered in a form the plugin cannot read.
/// </summary>
internal sealed class BraintreeApiException : Exception
{
    /// <summary>
    /// The operation appears only in the message and is not kept as a property.
    /// </summary>
    public BraintreeApiException(
        BraintreeOperation operation,
        BraintreeFailureKind kind,
        HttpStatusCode? httpStatus = null,
        string? errorCode = null)
        : base(BuildMessage(operation, kind, httpStatus, errorCode))
    {
        Kind = kind;
        HttpStatus = httpStatus;
        ErrorCode = errorCode;
    }

    /// <summary>What the exchange indicated.</summary>
    public BraintreeFailureKind Kind { get; }

    /// <summary>The HTTP status of the answer, when there was one.</summary>
    public HttpStatusCode? HttpStatus { get; }

    /// <summary>The error code Braintree gave, when there was one.</summary>
    public string? ErrorCode { get; }

    private static string BuildMessage(
        BraintreeOperation operation,
        BraintreeFailureKind kind,
        HttpStatusCode? httpStatus,
        string? errorCode)
    {
        // An empty error code is left out just like a null one. With HTTP 503 and no code, the
        // message ends in ", HTTP 503.".
        var status = httpStatus is { } http ? $", HTTP {(int)http}" : string.Empty;
        var code = string.IsNullOrEmpty(errorCode) ? string.Empty : $", error code {errorCode}";
        return $"Braintree {operation} failed: {kind}{status}{code}.";
    }
}

/// <summary>
/// Braintree answered, but said the attempt is not one it will make.
/// </summary>
internal sealed class BraintreeRefusalException : InvalidOperationException
{
    /// <summary>
    /// The message is the caller's own, and nothing is built from the kind.
    /// </summary>
    public BraintreeRefusalException(BraintreeFailureKind kind, string message)
        : base(message)
    {
        Kind = kind;
    }

    public BraintreeFailureKind Kind { get; }
}
