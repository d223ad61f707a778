/*
 * Holds the "errorClass" and "legacyCode" strings from an error's extensions object, either null
 * if omitted.
 */
namespace Renrelia.Hostpanel.Plugins.Braintree.Infrastructure.Dtos;

using System.Text.Json.Serialization;

internal sealed record BraintreeErrorExtensionsWire(
    [property: JsonPropertyName("errorClass")]
    string? ErrorClass,
    [property: JsonPropertyName("legacyCode")]
    string? LegacyCode);
