/*
 * Wraps the "refund" object of a payload, which deserializes as null if absent.
 */
namespace Renrelia.Hostpanel.Plugins.Braintree.Infrastructure.Dtos;

using System.Text.Json.Serialization;

internal sealed record BraintreeRefundPayloadWire(
    [property: JsonPropertyName("refund")]
    BraintreeRefundWire? Refund);
