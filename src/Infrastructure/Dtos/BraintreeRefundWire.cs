namespace Renrelia.Hostpanel.Plugins.Braintree.Infrastructure.Dtos;

using System.Text.Json.Serialization;

/// <summary>
/// System.Text.Json does not enforce non-nullable parameters, so a missing id or amount
/// arrives as null.
/// </summary>
internal sealed record BraintreeRefundWire(
    [property: JsonPropertyName("id")]
    string Id,
    [property: JsonPropertyName("orderId")]
    string? OrderId,
    [property: JsonPropertyName("amount")]
    BraintreeAmountWire Amount);
