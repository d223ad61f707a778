using Renrelia.Hostpanel.Plugins.Braintree.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>
/// The version and script addresses of the Braintree Drop-in the checkout page loads.
/// </summary>
internal static class BraintreeDropIn
{
    /// <summary>The version of the Drop-in, named in its own URL.</summary>
    public const string Version = "1.43.0";

    /// <summary>The versioned Drop-in bundle the checkout page loads.</summary>
    public const string ScriptUrl =
        $"https://js.braintreegateway.com/web/dropin/{Version}/js/dropin.min.js";

    /// <summary>
    /// Google's Pay script, which exposes the <c>google.payments.api.PaymentsClient</c>
    /// constructor used for Google Pay.
    /// </summary>
    public const string GooglePayScriptUrl = "https://pay.google.com/gp/p/js/pay.js";
}
