using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Braintree.Infrastructure.Dtos;

/// <summary>A money map exactly as Braintree sends it.</summary>
/// <param name="Value">The amount as a decimal string.</param>
/// <param name="CurrencyIsoCode">The alphabetic currency code.</param>
internal sealed record BraintreeAmountWire(
    [property: JsonPropertyName("value")] string Value,
    [property: JsonPropertyName("currencyIsoCode")] string CurrencyIsoCode);
