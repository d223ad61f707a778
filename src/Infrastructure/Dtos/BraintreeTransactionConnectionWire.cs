/*
 * The transaction connection exposes only its "edges" list; a missing list deserializes as null
 * rather than empty.
 */
namespace Renrelia.Hostpanel.Plugins.Braintree.Infrastructure.Dtos;

using System.Collections.Generic;
using System.Text.Json.Serialization;

internal sealed record BraintreeTransactionConnectionWire(
    [property: JsonPropertyName("edges")]
    IReadOnlyList<BraintreeTransactionEdgeWire>? Edges);
