using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Braintree.Infrastructure.Dtos;

/// <summary>The <c>CreateClientToken</c> payload.</summary>
/// <param name="ClientToken">The token the browser-side components authorise with.</param>
internal sealed record BraintreeClientTokenPayloadWire(
    [property: JsonPropertyName("clientToken")] string? ClientToken);
