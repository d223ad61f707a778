using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;

using Renrelia.Hostpanel.Plugins.Braintree.Domain;
using Renrelia.Hostpanel.Plugins.Braintree.Domain.Enums;

using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Braintree.Application;

/// <summary>
/// Reads a found transaction into the state of the payment.
/// </summary>
internal static class BraintreeTransactionStatusMapper
{
    /// <summary>
    /// Reads a transaction about the reference into the answer that goes back to the panel.
    /// </summary>
    /// <remarks>
    /// A transaction that is not for the reference, or one that says the charge went through but
    /// cannot name its id, currency or amount, is reported as pending rather than as paid.
    /// </remarks>
    /// <param name="transaction">The transaction Braintree found for the reference.</param>
    /// <param name="reference">The reference the plugin placed the charge under.</param>
    /// <param name="logger">Where a transaction that cannot be used is recorded.</param>
    /// <returns>The state of the payment the way the panel reads it.</returns>
    public static GatewayPaymentStatus
        Map(BraintreeTransaction transaction,
            string reference,
            ILogger logger)
    {
        // The word is read before any check, so even the pending answers carry Braintree's own
        // status word.
        var word = BraintreeWire.WordOf(transaction.Status);

        // This comes before the verdict, so a paid transaction for another order never marks this
        // one paid. It is answered pending and is asked about again.
        if (!transaction.IsFor(reference))
            return Unusable(word, logger);

        // VerdictOf only returns the three verdicts, so the discard arm is reached only if a new
        // verdict is added without a case here.
        return BraintreeTransactionStatuses.VerdictOf(transaction.Status) switch
               {
                   BraintreeVerdict.Paid => MapPaid(transaction, word, logger),
                   BraintreeVerdict.Declined =>
                       new(GatewayPaymentState.Failed, null, word, null, null, null),
                   BraintreeVerdict.Pending =>
                       new(GatewayPaymentState.Pending, null, word, null, null, null),
                   _ => throw new ArgumentOutOfRangeException(
                       nameof(transaction),
                       "Unknown Braintree verdict.")
               };
    }

    /// <summary>
    /// Reads a transaction whose verdict is paid, where it names its id, currency and amount.
    /// </summary>
    /// <param name="transaction">The transaction Braintree found for the reference.</param>
    /// <param name="word">The word Braintree uses for its state of the payment.</param>
    /// <param name="logger">Where a transaction that cannot be used is recorded.</param>
    /// <returns>The paid answer, or the pending answer where the transaction cannot be used.</returns>
    private static GatewayPaymentStatus
        MapPaid(BraintreeTransaction transaction,
                string word,
                ILogger logger)
    {
        // A code the plugin has no currency for comes back null and is sent to pending below.
        var currency = BraintreeCurrencies.FromAlpha(transaction.CurrencyCode);

        // "is not > 0" holds for null as well as for zero or less, so a missing amount and a zero
        // amount both fall to pending.
        if (string.IsNullOrEmpty(transaction.Id)
        || currency is null
        || transaction.AmountMinor is not > 0)
            return Unusable(word, logger);

        // The amount stays in minor units. The currency goes to the panel as its numeric code, not
        // the alphabetic one Braintree sent.
        return new(GatewayPaymentState.Paid,
                   transaction.Id,
                   word,
                   transaction.AmountMinor,
                   currency.Numeric,
                   null);
    }

    /// <summary>
    /// Answers the order as pending and records that the transaction was not usable.
    /// </summary>
    /// <param name="word">The word Braintree uses for its state of the payment.</param>
    /// <param name="logger">Where a transaction that cannot be used is recorded.</param>
    /// <returns>The pending answer.</returns>
    private static GatewayPaymentStatus Unusable(string word, ILogger logger)
    {
        logger.LogWarning("A Braintree transaction reports a final state but its order, id, currency " +
                          "or amount does not check out, so it is reported as pending");

        // Pending rather than failed keeps the order open, so a later read can still settle it.
        return new(GatewayPaymentState.Pending, null, word, null, null, null);
    }
}
