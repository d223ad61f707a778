namespace Renrelia.Hostpanel.Plugins.Braintree.Domain.Enums;

/// <summary>
/// How the gateway account is used.
/// </summary>
internal enum BraintreeMode
{
    /// <summary>
    /// Transactions are not processed for payment: these are the sandbox keys the account is
    /// given before it moves to production.
    /// </summary>
    Sandbox = 1,

    /// <summary>Transactions are processed for payment.</summary>
    Live = 2
}

/// <summary>
/// The calls the plugin makes of Braintree, each of which fails in a way of its own.
/// </summary>
internal enum BraintreeOperation
{
    /// <summary>Asking for a client token the Drop-in is opened with.</summary>
    CreateClientToken = 1,

    /// <summary>Charging a payment method the Drop-in produced.</summary>
    ChargePaymentMethod = 2,

    /// <summary>Finding the transaction a payment reference was placed with.</summary>
    FindTransaction = 3,

    /// <summary>Giving part, or the whole, of a transaction back.</summary>
    RefundTransaction = 4,

    /// <summary>Undoing a transaction that has not been settled.</summary>
    ReverseTransaction = 5,

    /// <summary>Checking that the credentials are accepted.</summary>
    Ping = 6,

    /// <summary>Reading a transaction back under its own id, in full.</summary>
    GetTransaction = 7
}

/// <summary>
/// The class of an error Braintree reports.
/// </summary>
internal enum BraintreeErrorClass
{
    /// <summary>The credentials were not recognised.</summary>
    Authentication = 1,

    /// <summary>The credentials may not do what was asked.</summary>
    Authorization = 2,

    /// <summary>Braintree failed internally.</summary>
    Internal = 3,

    /// <summary>What was asked for does not exist.</summary>
    NotFound = 4,

    /// <summary>What was asked is not implemented.</summary>
    NotImplemented = 5,

    /// <summary>A resource limit was reached.</summary>
    ResourceLimit = 6,

    /// <summary>The service was not available.</summary>
    ServiceAvailability = 7,

    /// <summary>The client is not supported.</summary>
    UnsupportedClient = 8,

    /// <summary>The request did not pass validation.</summary>
    Validation = 9,

    /// <summary>An error class this plugin does not recognise.</summary>
    Unknown = 10
}

/// <summary>
/// The state Braintree holds for a transaction.
/// </summary>
internal enum BraintreeTransactionStatus
{
    /// <summary>The transaction is authorised.</summary>
    Authorized = 1,

    /// <summary>The transaction is being authorised.</summary>
    Authorizing = 2,

    /// <summary>The authorisation expired before settlement.</summary>
    AuthorizationExpired = 3,

    /// <summary>The transaction failed.</summary>
    Failed = 4,

    /// <summary>The gateway rejected the transaction.</summary>
    GatewayRejected = 5,

    /// <summary>The processor declined the transaction.</summary>
    ProcessorDeclined = 6,

    /// <summary>The transaction is settled.</summary>
    Settled = 7,

    /// <summary>The settlement is confirmed.</summary>
    SettlementConfirmed = 8,

    /// <summary>The settlement was declined.</summary>
    SettlementDeclined = 9,

    /// <summary>The settlement is pending.</summary>
    SettlementPending = 10,

    /// <summary>The transaction is settling.</summary>
    Settling = 11,

    /// <summary>The transaction was submitted for settlement.</summary>
    SubmittedForSettlement = 12,

    /// <summary>The transaction was voided.</summary>
    Voided = 13,

    /// <summary>A status this plugin does not recognise.</summary>
    Unknown = 14
}

/// <summary>
/// What a transaction's state means for the order.
/// </summary>
internal enum BraintreeVerdict
{
    /// <summary>The payment went through.</summary>
    Paid = 1,

    /// <summary>The payment did not go through.</summary>
    Declined = 2,

    /// <summary>The payment is not final yet.</summary>
    Pending = 3
}
