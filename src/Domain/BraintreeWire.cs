/*
 * Translates between Braintree's upper-case wire words and the plugin's transaction-status and
 * error-class enums. ReadTransactionStatus and ReadErrorClass compare the raw text exactly against
 * the private constants below. A difference in case or spacing, and for error classes a null
 * value, therefore lands on Unknown instead of throwing. WordOf runs the status table the other
 * way and gives the lower-case UnknownWord for Unknown. That word matches no status constant, so
 * reading it back still yields Unknown, and every status survives a write-then-read. Only WordOf
 * throws, and only for a value outside the enum's named members.
 */
using Renrelia.Hostpanel.Plugins.Braintree.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>
/// The names Braintree goes by on the wire: transaction statuses and error classes.
/// </summary>
internal static class BraintreeWire
{
    /// <summary>
    /// Status words are shared by ReadTransactionStatus and WordOf, which keeps both directions in
    /// step. A new status needs its word here and an arm in each switch. Without them,
    /// ReadTransactionStatus reads it as Unknown and WordOf throws.
    /// </summary>
    private const string AuthorizedWord = "AUTHORIZED";
    private const string AuthorizingWord = "AUTHORIZING";
    /// <summary>
    /// AUTHORIZATION_EXPIRED reads as AuthorizationExpired, which VerdictOf counts as declined,
    /// while plain AUTHORIZED reads as Authorized and stays pending.
    /// </summary>
    private const string AuthorizationExpiredWord = "AUTHORIZATION_EXPIRED";
    private const string FailedWord = "FAILED";
    private const string GatewayRejectedWord = "GATEWAY_REJECTED";
    private const string ProcessorDeclinedWord = "PROCESSOR_DECLINED";
    /// <summary>
    /// SETTLED and SETTLEMENT_CONFIRMED are separate words, but both read to states that VerdictOf
    /// counts as paid and IsRefundable accepts.
    /// </summary>
    private const string SettledWord = "SETTLED";
    private const string SettlementConfirmedWord = "SETTLEMENT_CONFIRMED";
    private const string SettlementDeclinedWord = "SETTLEMENT_DECLINED";
    private const string SettlementPendingWord = "SETTLEMENT_PENDING";
    private const string SettlingWord = "SETTLING";
    private const string SubmittedForSettlementWord = "SUBMITTED_FOR_SETTLEMENT";
    private const string VoidedWord = "VOIDED";
    /// <summary>
    /// Error-class words are read only by ReadErrorClass and never written back. AUTHORIZATION here
    /// is an error class and has nothing to do with the AUTHORIZED status word.
    /// </summary>
    private const string AuthenticationWord = "AUTHENTICATION";
    private const string AuthorizationWord = "AUTHORIZATION";
    private const string InternalWord = "INTERNAL";
    /// <summary>
    /// Multi-word classes use underscores in upper case, so a raw "NOT FOUND" or "not_found"
    /// matches nothing and reads as Unknown.
    /// </summary>
    private const string NotFoundWord = "NOT_FOUND";
    private const string NotImplementedWord = "NOT_IMPLEMENTED";
    private const string ResourceLimitWord = "RESOURCE_LIMIT";
    private const string ServiceAvailabilityWord = "SERVICE_AVAILABILITY";
    private const string UnsupportedClientWord = "UNSUPPORTED_CLIENT";
    private const string ValidationWord = "VALIDATION";

    /// <summary>The word for a payment that was not charged.</summary>
    public const string NotChargedWord = "notCharged";

    /// <summary>The word for a refused nonce.</summary>
    public const string NonceRefusedWord = "nonceRefused";

    /// <summary>Reads a transaction status value.</summary>
    /// <remarks>
    /// A value the plugin does not model reads as
    /// <see cref="BraintreeTransactionStatus.Unknown"/>.
    /// </remarks>
    public static BraintreeTransactionStatus ReadTransactionStatus(string raw) =>
        raw switch
        {
            AuthorizedWord => BraintreeTransactionStatus.Authorized,
            AuthorizingWord => BraintreeTransactionStatus.Authorizing,
            AuthorizationExpiredWord => BraintreeTransactionStatus.AuthorizationExpired,
            FailedWord => BraintreeTransactionStatus.Failed,
            GatewayRejectedWord => BraintreeTransactionStatus.GatewayRejected,
            ProcessorDeclinedWord => BraintreeTransactionStatus.ProcessorDeclined,
            SettledWord => BraintreeTransactionStatus.Settled,
            SettlementConfirmedWord => BraintreeTransactionStatus.SettlementConfirmed,
            SettlementDeclinedWord => BraintreeTransactionStatus.SettlementDeclined,
            SettlementPendingWord => BraintreeTransactionStatus.SettlementPending,
            SettlingWord => BraintreeTransactionStatus.Settling,
            SubmittedForSettlementWord => BraintreeTransactionStatus.SubmittedForSettlement,
            VoidedWord => BraintreeTransactionStatus.Voided,
            _ => BraintreeTransactionStatus.Unknown,
        };

    /// <summary>The wire spelling of a status.</summary>
    public static string WordOf(BraintreeTransactionStatus status) =>
        status switch
        {
            BraintreeTransactionStatus.Authorized => AuthorizedWord,
            BraintreeTransactionStatus.Authorizing => AuthorizingWord,
            BraintreeTransactionStatus.AuthorizationExpired => AuthorizationExpiredWord,
            BraintreeTransactionStatus.Failed => FailedWord,
            BraintreeTransactionStatus.GatewayRejected => GatewayRejectedWord,
            BraintreeTransactionStatus.ProcessorDeclined => ProcessorDeclinedWord,
            BraintreeTransactionStatus.Settled => SettledWord,
            BraintreeTransactionStatus.SettlementConfirmed => SettlementConfirmedWord,
            BraintreeTransactionStatus.SettlementDeclined => SettlementDeclinedWord,
            BraintreeTransactionStatus.SettlementPending => SettlementPendingWord,
            BraintreeTransactionStatus.Settling => SettlingWord,
            BraintreeTransactionStatus.SubmittedForSettlement => SubmittedForSettlementWord,
            BraintreeTransactionStatus.Voided => VoidedWord,
            BraintreeTransactionStatus.Unknown => UnknownWord,
            _ => throw new ArgumentOutOfRangeException(nameof(status), status, "Unknown Braintree status."),
        };

    /// <summary>The word for a status the plugin does not know.</summary>
    public const string UnknownWord = "unknown";

    /// <summary>Reads an error class. A class the plugin does not name reads as <c>Unknown</c>.</summary>
    public static BraintreeErrorClass ReadErrorClass(string? raw) =>
        raw switch
        {
            AuthenticationWord => BraintreeErrorClass.Authentication,
            AuthorizationWord => BraintreeErrorClass.Authorization,
            InternalWord => BraintreeErrorClass.Internal,
            NotFoundWord => BraintreeErrorClass.NotFound,
            NotImplementedWord => BraintreeErrorClass.NotImplemented,
            ResourceLimitWord => BraintreeErrorClass.ResourceLimit,
            ServiceAvailabilityWord => BraintreeErrorClass.ServiceAvailability,
            UnsupportedClientWord => BraintreeErrorClass.UnsupportedClient,
            ValidationWord => BraintreeErrorClass.Validation,
            _ => BraintreeErrorClass.Unknown,
        };
}
