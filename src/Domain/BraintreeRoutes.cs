namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>The plugin's own routes, built from its provider-relative paths.</summary>
internal static class BraintreeRoutes
{
	public const string CheckoutRoute = "/checkout";

	public const string WebhookRoute = "/webhook";

	/// <summary>The query key carrying the order reference on the checkout URL.</summary>
	public const string OrderParameter = "order";

	private const string CallbackBase = "/api/plugins/braintree/callback";

	/// <summary>
	/// Only the scheme, host and port of returnUrl are kept, and its path and query are dropped. A
	/// reference from Create holds only unreserved characters, so escaping leaves it unchanged.
	/// </summary>
	public static string CheckoutUrl(Uri returnUrl, string reference) =>
		$"{returnUrl.GetLeftPart(UriPartial.Authority)}{CallbackBase}{CheckoutRoute}?{OrderParameter}={Uri.EscapeDataString(reference)}";
}
