/*
 * Top-level JSON response shape: "data" and "errors" each deserialize as null when the member is
 * absent.
 */
namespace Renrelia.Hostpanel.Plugins.Braintree.Infrastructure.Dtos;

using System.Collections.Generic;
using System.Text.Json.Serialization;

internal sealed record BraintreeEnvelopeWire(
    [property: JsonPropertyName("data")]
    BraintreeDataWire? Data,
    [property: JsonPropertyName("errors")]
    IReadOnlyList<BraintreeErrorWire>? Errors);
