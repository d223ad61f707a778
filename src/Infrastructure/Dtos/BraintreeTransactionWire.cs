/*
 * Records that System.Text.Json binds to gateway response JSON; an edge wraps one transaction
 * under "node" and a payload under "transaction", so both reply shapes share one transaction
 * record.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Braintree.Infrastructure.Dtos;

internal sealed record BraintreeTransactionEdgeWire(
    [property: JsonPropertyName("node")] BraintreeTransactionWire Node
);
internal sealed record BraintreeTransactionPayloadWire(
    [property: JsonPropertyName("transaction")] BraintreeTransactionWire Transaction
);
/// <summary>
/// The attributes fix the JSON names, so a C# property can be renamed freely, but changing an
/// attribute string stops that field from binding.
/// </summary>
internal sealed record BraintreeTransactionWire(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("orderId")] string OrderId,
    [property: JsonPropertyName("amount")] BraintreeAmountWire Amount,
    [property: JsonPropertyName("refunds")] IReadOnlyList<BraintreeRefundWire> Refunds
);
