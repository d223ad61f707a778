/*
 * Sends Braintree GraphQL requests over HTTP and turns each answer into a domain value or a
 * BraintreeApiException. Each public operation builds a body with BraintreeRequests and hands it
 * to SendAsync, which posts it to the endpoint for the configured mode with Basic credentials and
 * the version header, then reads at most MaxResponseBytes of the answer. Read checks GraphQL
 * errors first, then the HTTP status, then that a data object is present. The calling operation
 * then checks its own field of that data and maps it with BraintreeWireMapper. Transport faults,
 * error classes and statuses are each turned into a BraintreeFailureKind by one of the FailureOf
 * overloads.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Http;
using Renrelia.Hostpanel.Plugins.Braintree.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Braintree.Domain;
using Renrelia.Hostpanel.Plugins.Braintree.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Braintree.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.Braintree.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.Braintree.Infrastructure.Dtos;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Braintree.Infrastructure;

internal sealed class BraintreeApiClient : IBraintreeApi
{
    /// <summary>
    /// Passed separately to the send and to the body read, so each step gets its own 30-second
    /// limit.
    /// </summary>
    private static readonly TimeSpan CallTimeout = TimeSpan.FromSeconds(30);

    /// <summary>
    /// 256 * 1024 = 262,144 bytes; the gateway's Oversized fault maps to UnreadableAnswer in
    /// FailureOf.
    /// </summary>
    public const int MaxResponseBytes = 256 * 1024;

    private const string ApiVersion = "2019-01-01";
    private const string VersionHeader = "Braintree-Version";
    /// <summary>
    /// PingAsync requires the ping field to equal this exactly, compared ordinally, so "Pong"
    /// fails.
    /// </summary>
    private const string PingAnswer = "pong";

    private readonly HttpClient _http;
    private readonly PluginHttp _gateway;
    private readonly BraintreeClientOptions _options;
    private readonly Uri _endpoint;
    /// <summary>
    /// Built once here and attached to every request in SendAsync.
    /// </summary>
    private readonly AuthenticationHeaderValue _authorization;
    private readonly ILogger _logger;

    public BraintreeApiClient(
        HttpClient http, BraintreeClientOptions options, ILogger logger, TimeProvider clock)
    {
        _http = http;
        _gateway = new PluginHttp(clock);
        _options = options;
        _endpoint = BraintreeHosts.GraphQlEndpoint(options.Mode);
        // The Basic credential is the base64 of the UTF-8 bytes of "PublicKey:PrivateKey"; keys
        // "a" and "b" encode the three-character text "a:b".
        _authorization = new AuthenticationHeaderValue(
            "Basic",
            Convert.ToBase64String(Encoding.UTF8.GetBytes(options.PublicKey + ":" + options.PrivateKey)));
        _logger = logger;
    }

    public async Task<string> CreateClientTokenAsync(CancellationToken ct)
    {
        var request = BraintreeRequests.CreateClientToken(_options.MerchantAccountId);
        var data = await SendAsync(BraintreeOperation.CreateClientToken, request, ct)
            .ConfigureAwait(false);
        // A missing createClientToken object and an empty token both end in ClientTokenNotUsable,
        // so callers never receive an empty string.
        var token = data.CreateClientToken?.ClientToken;
        return token is { Length: > 0 }
            ? token
            : throw new BraintreeApiException(
                BraintreeOperation.CreateClientToken, BraintreeFailureKind.ClientTokenNotUsable);
    }

    public async Task<BraintreeTransaction> ChargeAsync(BraintreeCharge charge, CancellationToken ct)
    {
        var request = BraintreeRequests.ChargePaymentMethod(
            charge, _options.MerchantAccountId, _options.DescriptorName);
        var data = await SendAsync(BraintreeOperation.ChargePaymentMethod, request, ct)
            .ConfigureAwait(false);
        // An answer without GraphQL errors can still lack the transaction, and that case is
        // treated as unreadable.
        var wire = data.ChargePaymentMethod?.Transaction;
        return wire is null
            ? throw new BraintreeApiException(
                BraintreeOperation.ChargePaymentMethod, BraintreeFailureKind.UnreadableAnswer)
            : BraintreeWireMapper.ToDomain(wire);
    }

    public async Task<BraintreeTransaction?> FindTransactionAsync(string reference, CancellationToken ct)
    {
        var request = BraintreeRequests.FindTransaction(reference);
        var data = await SendAsync(BraintreeOperation.FindTransaction, request, ct).ConfigureAwait(false);
        // A missing search path is an error, while an empty edge list is a normal "not found".
        var edges = data.Search?.Transactions?.Edges
            ?? throw new BraintreeApiException(
                BraintreeOperation.FindTransaction, BraintreeFailureKind.UnreadableAnswer);
        // A reference must match at most one transaction: zero gives null, one is mapped, and two
        // or more throw AmbiguousTransactions.
        return edges.Count switch
        {
            0 => null,
            1 => edges[0].Node is { } node
                ? BraintreeWireMapper.ToDomain(node)
                : throw new BraintreeApiException(
                    BraintreeOperation.FindTransaction, BraintreeFailureKind.UnreadableAnswer),
            _ => throw new BraintreeApiException(
                BraintreeOperation.FindTransaction, BraintreeFailureKind.AmbiguousTransactions),
        };
    }

    public async Task<BraintreeTransaction?> GetTransactionAsync(
        string transactionId, CancellationToken ct)
    {
        var request = BraintreeRequests.GetTransaction(transactionId);
        var data = await SendAsync(BraintreeOperation.GetTransaction, request, ct)
            .ConfigureAwait(false);
        // A null node means the id matched nothing, so it returns null instead of throwing.
        if (data.Node is null)
        {
            return null;
        }

        // A node that is present but has no id is malformed rather than absent.
        return string.IsNullOrEmpty(data.Node.Id)
            ? throw new BraintreeApiException(
                BraintreeOperation.GetTransaction, BraintreeFailureKind.UnreadableAnswer)
            : BraintreeWireMapper.ToDomain(data.Node);
    }

    public async Task<BraintreeRefund> RefundAsync(
        string transactionId, long amountMinor, BraintreeCurrency currency,
        string refundId, CancellationToken ct)
    {
        var request = BraintreeRequests.RefundTransaction(
            transactionId, amountMinor, currency, refundId);
        var data = await SendAsync(BraintreeOperation.RefundTransaction, request, ct)
            .ConfigureAwait(false);
        // A refund call whose answer has no refund object counts as not accepted.
        var wire = data.RefundTransaction?.Refund;
        return wire is null
            ? throw new BraintreeApiException(
                BraintreeOperation.RefundTransaction, BraintreeFailureKind.RefundNotAccepted)
            : BraintreeWireMapper.ToDomain(wire);
    }

    public async Task<string> ReverseAsync(string transactionId, CancellationToken ct)
    {
        var request = BraintreeRequests.ReverseTransaction(transactionId);
        var data = await SendAsync(BraintreeOperation.ReverseTransaction, request, ct)
            .ConfigureAwait(false);
        // Only a non-empty reversal id counts as success.
        var reversal = data.ReverseTransaction?.Reversal?.Id;
        return reversal is { Length: > 0 }
            ? reversal
            : throw new BraintreeApiException(
                BraintreeOperation.ReverseTransaction, BraintreeFailureKind.ReversalNotAccepted);
    }

    public async Task PingAsync(CancellationToken ct)
    {
        var data = await SendAsync(BraintreeOperation.Ping, BraintreeRequests.Ping(), ct)
            .ConfigureAwait(false);
        // Success is only the absence of an exception; nothing is returned.
        if (!string.Equals(data.Ping, PingAnswer, StringComparison.Ordinal))
        {
            throw new BraintreeApiException(
                BraintreeOperation.Ping, BraintreeFailureKind.UnreadableAnswer);
        }
    }

    private async Task<BraintreeDataWire> SendAsync(
        BraintreeOperation operation, BraintreeGraphQlRequestWire body, CancellationToken ct)
    {
        // A new message is built per call because an HttpRequestMessage cannot be sent twice; it
        // is disposed when the method ends.
        using var request = new HttpRequestMessage(HttpMethod.Post, _endpoint)
        {
            Content = new StringContent(
                JsonSerializer.Serialize(body), Encoding.UTF8, "application/json"),
        };
        request.Headers.Authorization = _authorization;
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        // TryAddWithoutValidation adds the custom header without the header value being checked
        // against HTTP format rules.
        request.Headers.TryAddWithoutValidation(VersionHeader, ApiVersion);
        try
        {
            using var response = await _gateway
                .SendAsync(_http, request, CallTimeout, ct).ConfigureAwait(false);
            PluginHttp.EnsureFinalHost(response, _endpoint);
            var bytes = await _gateway
                .ReadBoundedAsync(response, MaxResponseBytes, CallTimeout, ct)
                .ConfigureAwait(false);
            // The status goes to Read along with the bytes, because a non-2xx body may still hold
            // GraphQL errors that classify the failure more precisely.
            return Read(operation, response.StatusCode, bytes);
        }
        catch (PluginHttpException failure)
        {
            _logger.LogWarning("Braintree {Operation} did not complete: {Fault}",
                operation, failure.Fault);
            throw new BraintreeApiException(operation, FailureOf(failure.Fault));
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            // Reached only when the caller's token was not cancelled, so it is the gateway's own
            // limit firing; a cancellation the caller asked for propagates unchanged.
            _logger.LogWarning("Braintree {Operation} timed out", operation);
            throw new BraintreeApiException(operation, BraintreeFailureKind.Timeout);
        }
    }

    private BraintreeDataWire Read(
        BraintreeOperation operation, HttpStatusCode status, byte[] bytes)
    {
        var envelope = Deserialize(bytes);
        var errors = envelope?.Errors;
        // Errors are checked before the status, so a 4xx answer carrying an error is classed by
        // its error class; only the first error is used.
        if (errors is { Count: > 0 })
        {
            throw ErrorFailure(operation, status, errors[0]);
        }

        // Reached only without GraphQL errors: 429 gives RateLimited, 503 gives ServerError, and
        // 404 gives HttpStatus.
        if ((int)status is < 200 or > 299)
        {
            _logger.LogWarning("Braintree {Operation} answered HTTP {Status}", operation, (int)status);
            throw new BraintreeApiException(operation, FailureOf(status), status);
        }

        // A 2xx answer whose JSON failed to parse, or that lacks data, ends here as
        // UnreadableAnswer with its status attached.
        return envelope?.Data
            ?? throw new BraintreeApiException(
                operation, BraintreeFailureKind.UnreadableAnswer, status);
    }

    /// <summary>
    /// Malformed JSON becomes null instead of an exception, so Read falls through to the status
    /// check and then to UnreadableAnswer.
    /// </summary>
    private static BraintreeEnvelopeWire? Deserialize(byte[] bytes)
    {
        try
        {
            return JsonSerializer.Deserialize<BraintreeEnvelopeWire>(bytes);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Logs the class and code and returns the exception so Read can throw it.
    /// </summary>
    private BraintreeApiException ErrorFailure(
        BraintreeOperation operation, HttpStatusCode status, BraintreeErrorWire error)
    {
        var errorClass = BraintreeWire.ReadErrorClass(error.Extensions?.ErrorClass);
        var code = BraintreeErrorCodes.Read(error.Extensions?.LegacyCode);
        _logger.LogWarning("Braintree {Operation} answered an error of class {ErrorClass} {ErrorCode}",
            operation, errorClass, code);
        return new BraintreeApiException(operation, FailureOf(errorClass), status, code);
    }

    /// <summary>
    /// An unlisted fault throws ArgumentOutOfRangeException rather than a BraintreeApiException, so
    /// a new PluginHttpFault value needs its own arm here.
    /// </summary>
    private static BraintreeFailureKind FailureOf(PluginHttpFault fault) => fault switch
    {
        PluginHttpFault.Failed => BraintreeFailureKind.ConnectionFailed,
        PluginHttpFault.TimedOut => BraintreeFailureKind.Timeout,
        PluginHttpFault.Oversized => BraintreeFailureKind.UnreadableAnswer,
        PluginHttpFault.RedirectedAway => BraintreeFailureKind.RedirectedAway,
        _ => throw new ArgumentOutOfRangeException(nameof(fault), fault, "Unknown HTTP fault."),
    };

    /// <summary>
    /// Relies on the numeric order of the enum: any status of 500 or above is a server error.
    /// </summary>
    private static BraintreeFailureKind FailureOf(HttpStatusCode status) => status switch
    {
        HttpStatusCode.TooManyRequests => BraintreeFailureKind.RateLimited,
        _ when status >= HttpStatusCode.InternalServerError => BraintreeFailureKind.ServerError,
        _ => BraintreeFailureKind.HttpStatus,
    };

    /// <summary>
    /// Several error classes share one failure kind, and an unlisted class throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static BraintreeFailureKind FailureOf(BraintreeErrorClass errorClass) => errorClass switch
    {
        BraintreeErrorClass.Authentication => BraintreeFailureKind.Unauthenticated,
        BraintreeErrorClass.Authorization => BraintreeFailureKind.Forbidden,
        BraintreeErrorClass.NotFound => BraintreeFailureKind.NotFound,
        BraintreeErrorClass.Validation => BraintreeFailureKind.Rejected,
        BraintreeErrorClass.ResourceLimit => BraintreeFailureKind.RateLimited,
        BraintreeErrorClass.Internal or BraintreeErrorClass.ServiceAvailability =>
            BraintreeFailureKind.ServerError,
        BraintreeErrorClass.NotImplemented or BraintreeErrorClass.UnsupportedClient =>
            BraintreeFailureKind.NotSupported,
        BraintreeErrorClass.Unknown => BraintreeFailureKind.UnknownError,
        _ => throw new ArgumentOutOfRangeException(nameof(errorClass), errorClass, "Unknown error class."),
    };
}
