/*
 * A reversal's "id" and "status", both kept as raw strings with no mapping of status values.
 */
namespace Renrelia.Hostpanel.Plugins.Braintree.Infrastructure.Dtos;

using System.Text.Json.Serialization;

internal sealed record BraintreeReversalWire(
    [property: JsonPropertyName("id")]
    string Id,
    [property: JsonPropertyName("status")]
    string Status);
