namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>
/// What a succeeded refund transaction is handed back as: its id, the order id it belongs to, and the
/// refunded amount the gateway reports, if any.
/// </summary>
internal sealed record BraintreeRefund(string Id, string? OrderId, long? AmountMinor);
