using Renrelia.Hostpanel.Plugins.Braintree.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>
/// A Braintree transaction as the online-payment plugin needs to see it.
/// </summary>
/// <param name="Id">The Braintree transaction id.</param>
/// <param name="OrderId">
/// The merchant order id given to Braintree when the sale was created.
/// </param>
/// <param name="Status">Where the transaction sits in its lifecycle.</param>
/// <param name="CurrencyCode">ISO 4217 currency of both amounts.</param>
/// <param name="AmountMinor">
/// What the customer paid, in minor units, or <see langword="null"/> when it is
/// not known.
/// </param>
/// <param name="Refunds">
/// Refunds already recorded against this transaction.
/// </param>
internal sealed record BraintreeTransaction(
    string Id,
    string OrderId,
    BraintreeTransactionStatus Status,
    string? CurrencyCode,
    long? AmountMinor,
    IReadOnlyList<BraintreeRefund> Refunds)
{
    /// <summary>True when this transaction was made for the given hostpanel invoice.</summary>
    public bool IsFor(string reference) =>
        string.Equals(OrderId, reference, StringComparison.Ordinal);
}
