/*
 * One "errors" entry; only its extensions object is read, possibly null.
 */
namespace Renrelia.Hostpanel.Plugins.Braintree.Infrastructure.Dtos;

using System.Text.Json.Serialization;

internal sealed record BraintreeErrorWire(
    [property: JsonPropertyName("extensions")]
    BraintreeErrorExtensionsWire? Extensions);
