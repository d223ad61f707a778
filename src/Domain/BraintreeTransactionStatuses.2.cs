using Renrelia.Hostpanel.Plugins.Braintree.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>
/// Reads the state Braintree holds for a transaction into the verdict it gives the order.
/// </summary>
internal static class BraintreeTransactionStatuses
{
    /// <summary>The statuses under which Braintree accepts the payment.</summary>
    private static readonly HashSet<BraintreeTransactionStatus> Accepted =
    [
        BraintreeTransactionStatus.SubmittedForSettlement,
        BraintreeTransactionStatus.Settling,
        BraintreeTransactionStatus.Settled,
        BraintreeTransactionStatus.SettlementConfirmed,
        BraintreeTransactionStatus.SettlementPending
    ];

    /// <summary>The statuses in which a transaction is still on its way to a final state.</summary>
    private static readonly HashSet<BraintreeTransactionStatus> InProgress =
    [
        BraintreeTransactionStatus.Authorizing
    ];

    /// <summary>The statuses Braintree reports when the payment did not go through.</summary>
    private static readonly HashSet<BraintreeTransactionStatus> Declined =
    [
        BraintreeTransactionStatus.GatewayRejected,
        BraintreeTransactionStatus.ProcessorDeclined,
        BraintreeTransactionStatus.Failed,
        BraintreeTransactionStatus.Voided,
        BraintreeTransactionStatus.SettlementDeclined,
        BraintreeTransactionStatus.AuthorizationExpired
    ];

    /// <summary>
    /// Reads the state Braintree holds for a transaction into the verdict it gives the order.
    /// </summary>
    /// <param name="status">The state Braintree holds for the transaction.</param>
    /// <returns>The verdict; pending for a state without a rule.</returns>
    public static BraintreeVerdict VerdictOf(BraintreeTransactionStatus status)
    {
        // Submitted for settlement already counts as paid, before the money has settled. The three
        // sets share no status, so the order of these checks does not change the result.
        if (Accepted.Contains(status))
            return BraintreeVerdict.Paid;

        // Voided and an expired authorisation count as declined, since no money will be taken
        // under either.
        if (Declined.Contains(status))
            return BraintreeVerdict.Declined;

        // Authorized and Unknown are in no set and reach the same pending answer through the
        // fallback below.
        if (InProgress.Contains(status))
            return BraintreeVerdict.Pending;

        // A status Braintree reports that this mapping has no rule for is still one it answered
        // for, so it is asked about again rather than counted against the order.
        return BraintreeVerdict.Pending;
    }
}
