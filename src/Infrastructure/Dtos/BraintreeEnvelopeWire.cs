namespace Renrelia.Hostpanel.Plugins.Braintree.Infrastructure.Dtos;

using System.Collections.Generic;

/// <summary>
/// Data and Errors are both nullable, so a response may carry either, both or neither.
/// </summary>
internal sealed record BraintreeEnvelopeWire(
    [property: System.Text.Json.Serialization.JsonPropertyName("data")]
    BraintreeDataWire? Data,
    [property: System.Text.Json.Serialization.JsonPropertyName("errors")]
    IReadOnlyList<BraintreeErrorWire>? Errors);
