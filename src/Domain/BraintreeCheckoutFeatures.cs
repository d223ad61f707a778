namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>
/// The buyer-facing checkout form the driver asks the SDK to build.
///
/// Braintree's hosted checkout is <i>not</i> one redirect: it composes n alternative nonce
/// sources — cards first, then whichever wallets are switched on — and the driver chooses
/// the set here, once, per session. Every flag below therefore changes what the buyer
/// actually sees on the page; none of them is advisory.
///
/// <para>
/// <b>PayPal and Google Pay are opt-in.</b> Each switch in this record changes the buyer's
/// experience and may depend on a merchant-side prerequisite — PayPal needs its
/// enabled-account condition to hold, Google Pay its merchant id.
/// </para>
/// </summary>
internal sealed record BraintreeCheckoutFeatures(
    bool ThreeDSecure,
    bool PayPal,
    bool GooglePay,
    string? GooglePayMerchantId,
    bool CollectDeviceData
);
