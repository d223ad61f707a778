namespace Renrelia.Hostpanel.Plugins.Braintree.Domain.Enums;

/// <summary>
/// What the answer Braintree gave, or did not give, comes to once it raises.
/// </summary>
internal enum BraintreeFailureKind
{
    /// <summary>No value was configured for a setting the gateway needs.</summary>
    SettingMissing = 1,

    /// <summary>A configured value is not one Braintree is able to use.</summary>
    SettingInvalid = 2,

    /// <summary>The invoice is in a currency Braintree does not transact in.</summary>
    UnsupportedCurrency = 3,

    /// <summary>
    /// The answer that came back was for another order than the one it was asked about, so it
    /// cannot be acted upon.
    /// </summary>
    AnswerForAnotherOrder = 4,

    /// <summary>Braintree holds no transaction under the reference.</summary>
    TransactionNotFound = 5,

    /// <summary>The transaction under the reference has not settled yet, so it cannot be refunded.</summary>
    TransactionNotSettled = 6,

    /// <summary>The refund asked for is more than the payment it is for.</summary>
    RefundExceedsPayment = 7,

    /// <summary>The transaction does not state what it was charged for.</summary>
    AmountUnreadable = 8,

    /// <summary>Several transactions could be held to be the charge for the reference.</summary>
    AmbiguousTransactions = 9,

    /// <summary>Braintree did not accept the refund.</summary>
    RefundNotAccepted = 10,

    /// <summary>Braintree could not give a usable client token.</summary>
    ClientTokenNotUsable = 11,

    /// <summary>Braintree did not answer within the time the call was given.</summary>
    Timeout = 12,

    /// <summary>Braintree could not be reached.</summary>
    ConnectionFailed = 13,

    /// <summary>Braintree answered with an HTTP status this plugin does not otherwise name.</summary>
    HttpStatus = 14,

    /// <summary>Braintree answered, but not with anything this plugin could read.</summary>
    UnreadableAnswer = 15,

    /// <summary>The request was redirected to a different host than the one expected.</summary>
    RedirectedAway = 16,

    /// <summary>The credentials were not recognised by the gateway.</summary>
    Unauthenticated = 17,

    /// <summary>The credentials may not do what was asked.</summary>
    Forbidden = 18,

    /// <summary>The lookup returned no matching resource.</summary>
    NotFound = 19,

    /// <summary>Braintree refused the request without it being the credentials that were at fault.</summary>
    Rejected = 20,

    /// <summary>Braintree was asked so often it would not answer this request.</summary>
    RateLimited = 21,

    /// <summary>Braintree's own service failed to answer for a request that was understood.</summary>
    ServerError = 22,

    /// <summary>What was asked is not supported.</summary>
    NotSupported = 23,

    /// <summary>Braintree failed without an answer this plugin recognises, or at all.</summary>
    UnknownError = 24,

    /// <summary>The store is not one this plugin can be used with.</summary>
    StoreNotSupported = 25,

    /// <summary>Braintree declined to undo a transaction that has not settled.</summary>
    ReversalNotAccepted = 27
}
