using Renrelia.Hostpanel.Plugins.Braintree.Domain;

namespace Renrelia.Hostpanel.Plugins.Braintree.Application;

/// <summary>
/// What the plugin remembers about an order between opening the Drop-in and placing the charge:
/// the amount, the currency and the URL the customer returns to, and optionally the customer and
/// the line items of the order. It holds no card data.
/// </summary>
internal sealed record BraintreePendingOrder(
    long AmountMinor,
    string Currency,
    string ReturnUrl,
    BraintreeCustomerDetails? Customer = null,
    IReadOnlyList<BraintreeLineItem>? Lines = null);
