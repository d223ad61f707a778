using System.Collections.Generic;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>
/// One payment, as the Braintree driver sees it: the nonce from the checkout widget, the
/// amount in minor units, the reference stamped on the transaction, and the consumer details
/// the issuer's fraud assessment and the <c>PayPal</c> experience both want.
///
/// <para>
/// <b>Why the nonce arrives here rather than as a parameter.</b> The driver advertises
/// <c>NeedsCheckout</c>, so the panel acquires the nonce through the widget (see
/// <see cref="BraintreeCheckoutFeatures"/>) and hands it to the charge path the way an opaque
/// payment token travels — as part of the charge bundle, not as a loose argument. A nonce is
/// single-use and grants exactly one transaction; it is useless except at the moment it is
/// submitted, which is why it never outlives this call.
/// </para>
///
/// <para>
/// The panel works in minor units and the currency's decimal places live with its code.
/// Braintree refuses any currency it does not accept, so the currency travels separately and
/// is validated before a request is built.
/// </para>
/// </summary>
internal sealed record BraintreeCharge(
    string Nonce,
    string Reference,
    long AmountMinor,
    BraintreeCurrency Currency,
    string? DeviceData,
    BraintreeCustomerDetails? Customer,
    IReadOnlyList<BraintreeLineItem>? Lines
);
