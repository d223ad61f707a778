using Renrelia.Hostpanel.Plugins.Braintree.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>
/// The reading of Braintree's <c>TransactionStatus</c>, and which of those
/// values the plugin acts on.
/// </summary>
internal static class BraintreeTransactionStatuses
{
    /// <summary>The verdict the plugin returns for a charge.</summary>
    public static BraintreeVerdict VerdictOf(BraintreeTransactionStatus status)
    {
        switch (status)
        {
            case BraintreeTransactionStatus.Authorized:
            case BraintreeTransactionStatus.Authorizing:
            case BraintreeTransactionStatus.SettlementPending:
            // A status the plugin does not model reads as Unknown. Such a status is held as
            // pending rather than treated as paid or declined.
            case BraintreeTransactionStatus.Unknown:
                return BraintreeVerdict.Pending;
            // Submitted for settlement already counts as paid. IsReversible still accepts this
            // status, so a paid transaction here can be reversed.
            case BraintreeTransactionStatus.SubmittedForSettlement:
            case BraintreeTransactionStatus.Settling:
            case BraintreeTransactionStatus.Settled:
            case BraintreeTransactionStatus.SettlementConfirmed:
                return BraintreeVerdict.Paid;
            case BraintreeTransactionStatus.Failed:
            case BraintreeTransactionStatus.GatewayRejected:
            case BraintreeTransactionStatus.ProcessorDeclined:
            case BraintreeTransactionStatus.SettlementDeclined:
            case BraintreeTransactionStatus.AuthorizationExpired:
            case BraintreeTransactionStatus.Voided:
                return BraintreeVerdict.Declined;
            default:
                // This is reached only by a value outside the declared members, such as an integer
                // cast to the enum.
                throw new ArgumentOutOfRangeException(nameof(status), status, "Unknown Braintree status.");
        }
    }

    /// <summary>Whether a transaction in this state can be refunded.</summary>
    /// <remarks>
    /// Only a settled or settling transaction can be refunded.
    /// </remarks>
    public static bool IsRefundable(BraintreeTransactionStatus status) =>
        status switch
        {
            BraintreeTransactionStatus.Settled or BraintreeTransactionStatus.SettlementConfirmed or BraintreeTransactionStatus.Settling => true,
            _ => false,
        };

    /// <summary>
    /// Whether a transaction may be reversed rather than refunded: it is
    /// authorized, pending settlement, or submitted for settlement.
    /// </summary>
    public static bool IsReversible(BraintreeTransactionStatus status) =>
        status is BraintreeTransactionStatus.Authorized
            or BraintreeTransactionStatus.SettlementPending
            or BraintreeTransactionStatus.SubmittedForSettlement;
}
