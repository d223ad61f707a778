using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.Braintree.Domain;
using Renrelia.Hostpanel.Plugins.Braintree.Infrastructure.Dtos;

namespace Renrelia.Hostpanel.Plugins.Braintree.Infrastructure;

/// <summary>Maps the GraphQL wire into domain results.</summary>
internal static class BraintreeWireMapper
{
    /// <summary>Maps a wire transaction.</summary>
    /// <param name="wire">The wire node.</param>
    /// <returns>The domain transaction.</returns>
    public static BraintreeTransaction ToDomain(BraintreeTransactionWire wire)
    {
        // A missing refunds list maps to none, and OfType drops null entries the list may hold.
        IReadOnlyList<BraintreeRefund> refunds = (wire.Refunds ?? [])
            .OfType<BraintreeRefundWire>()
            .Select(ToDomain)
            .ToList();

        // The currency code is passed as sent even when unrecognised; in that case the amount
        // reads as null.
        return new BraintreeTransaction(
            wire.Id,
            wire.OrderId,
            BraintreeWire.ReadTransactionStatus(wire.Status),
            wire.Amount?.CurrencyIsoCode,
            ReadMinor(wire.Amount),
            refunds);
    }

    /// <summary>Maps a wire refund.</summary>
    /// <param name="wire">The wire node.</param>
    /// <returns>The domain refund.</returns>
    public static BraintreeRefund ToDomain(BraintreeRefundWire wire)
    {
        return new BraintreeRefund(wire.Id, wire.OrderId, ReadMinor(wire.Amount));
    }

    /// <summary>Reads a money map's decimal amount into minor units.</summary>
    /// <param name="amount">The wire amount, if present.</param>
    /// <returns>The minor units, or <c>null</c> if unreadable.</returns>
    private static long? ReadMinor(BraintreeAmountWire? amount)
    {
        // Without a known currency the decimal places are unknown, so the amount is unreadable.
        BraintreeCurrency? currency = BraintreeCurrencies.FromAlpha(amount?.CurrencyIsoCode);

        if (currency is null || string.IsNullOrEmpty(amount?.Value))
        {
            return null;
        }

        // Malformed or oversized values yield null instead of throwing, so one bad amount does not
        // fail the whole mapping.
        try
        {
            long minor = PluginMoney.ToMinorUnits(amount.Value, currency.Numeric);

            // A negative amount is treated as unreadable.
            return minor < 0 ? null : minor;
        }
        catch (FormatException)
        {
            return null;
        }
        catch (OverflowException)
        {
            return null;
        }
    }
}
