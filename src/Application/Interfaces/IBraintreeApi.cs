using Renrelia.Hostpanel.Plugins.Braintree.Domain;

namespace Renrelia.Hostpanel.Plugins.Braintree.Application.Interfaces;

/// <summary>
/// The operations the plugin needs of Braintree.
/// </summary>
internal interface IBraintreeApi
{
    /// <summary>
    /// Requests a client token the Drop-in is opened with.
    /// </summary>
    /// <param name="ct">The token that stops the work.</param>
    /// <returns>The credential the Drop-in is opened with.</returns>
    Task<string> CreateClientTokenAsync(CancellationToken ct);

    /// <summary>
    /// Charges a payment method the Drop-in produced, and reads back the transaction Braintree
    /// placed.
    /// </summary>
    /// <remarks>
    /// A transaction Braintree declines is a transaction, not a fault. Only what stops one being
    /// placed or answered at all raises.
    /// </remarks>
    /// <param name="charge">The charge to place.</param>
    /// <param name="ct">The token that stops the work.</param>
    /// <returns>The transaction Braintree handed back for the charge.</returns>
    Task<BraintreeTransaction> ChargeAsync(BraintreeCharge charge, CancellationToken ct);

    /// <summary>
    /// Finds the transaction a payment reference was placed with.
    /// </summary>
    /// <param name="reference">The reference the plugin placed the charge with.</param>
    /// <param name="ct">The token that stops the work.</param>
    /// <returns>The transaction Braintree has on record for the reference.</returns>
    Task<BraintreeTransaction?> FindTransactionAsync(string reference, CancellationToken ct);

    /// <summary>
    /// Reads back the transaction under its own id, in full.
    /// </summary>
    /// <param name="transactionId">The transaction the panel recorded for the order.</param>
    /// <param name="ct">The token that stops the work.</param>
    /// <returns>The transaction.</returns>
    Task<BraintreeTransaction?> GetTransactionAsync(string transactionId, CancellationToken ct);

    /// <summary>
    /// Refunds part, or the whole, of a transaction Braintree has settled.
    /// </summary>
    /// <param name="transactionId">The transaction being refunded.</param>
    /// <param name="amountMinor">The amount to give back, in the minor units of the currency.</param>
    /// <param name="currency">The currency the refund is stated in.</param>
    /// <param name="refundId">The reference the merchant identifies the refund by, so that
    /// the same panel request can never give the customer's money back twice.</param>
    /// <param name="ct">The token that stops the work.</param>
    /// <returns>The refund Braintree recorded.</returns>
    Task<BraintreeRefund> RefundAsync(string transactionId,
                                      long amountMinor,
                                      BraintreeCurrency currency,
                                      string refundId,
                                      CancellationToken ct);

    /// <summary>
    /// Asks Braintree to undo a transaction that was authorised but not yet settled, so that
    /// no money is taken from the card.
    /// </summary>
    /// <remarks>
    /// This is a different thing from <see cref="RefundAsync"/>, which remains for a transaction
    /// that <i>has</i> settled.
    /// </remarks>
    /// <param name="transactionId">The transaction to undo.</param>
    /// <param name="ct">The token that stops the work.</param>
    /// <returns>The reversing transaction Braintree placed.</returns>
    Task<string> ReverseAsync(string transactionId, CancellationToken ct);

    /// <summary>
    /// Checks that Braintree accepts the configured credentials, without placing a charge.
    /// </summary>
    /// <param name="ct">The token that stops the work.</param>
    /// <returns>A task that completes once Braintree has answered for them.</returns>
    Task PingAsync(CancellationToken ct);
}
