using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Braintree.Infrastructure.Dtos;

/// <summary>
/// The <c>data</c> member of a GraphQL response. Every member is optional: a response may carry only
/// <c>errors</c>.
/// </summary>
/// <param name="CreateClientToken">The client-token payload, when the operation returned one.</param>
/// <param name="ChargePaymentMethod">The charge payload.</param>
/// <param name="RefundTransaction">The refund payload.</param>
/// <param name="Search">The entity search, used to find a transaction by our order number.</param>
/// <param name="ReverseTransaction">The void payload.</param>
/// <param name="Ping">The connection test's answer — a word, not a payload.</param>
/// <param name="Node">A transaction looked up by identifier, under whatever type it resolved to.</param>
internal sealed record BraintreeDataWire(
    [property: JsonPropertyName("createClientToken")] BraintreeClientTokenPayloadWire? CreateClientToken,
    [property: JsonPropertyName("chargePaymentMethod")] BraintreeTransactionPayloadWire? ChargePaymentMethod,
    [property: JsonPropertyName("refundTransaction")] BraintreeRefundPayloadWire? RefundTransaction,
    [property: JsonPropertyName("search")] BraintreeSearchWire? Search,
    [property: JsonPropertyName("reverseTransaction")] BraintreeReversalPayloadWire? ReverseTransaction,
    [property: JsonPropertyName("ping")] string? Ping,
    [property: JsonPropertyName("node")] BraintreeTransactionWire? Node);
