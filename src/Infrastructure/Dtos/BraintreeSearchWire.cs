/*
 * Holds the "transactions" connection of a search result, null if that member is absent.
 */
namespace Renrelia.Hostpanel.Plugins.Braintree.Infrastructure.Dtos;

using System.Text.Json.Serialization;

internal sealed record BraintreeSearchWire(
    [property: JsonPropertyName("transactions")]
    BraintreeTransactionConnectionWire? Transactions);
