using System.Linq;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>
/// The currencies Braintree will actually authorize.
///
/// Braintree is strict about currency: an unsupported currency fails authorization. The
/// driver therefore checks before it builds a request, using the alpha code to find the
/// supported currency.
///
/// The set is a fixed list of ISO 4217 currencies, each with its alpha and numeric code.
/// </summary>
internal sealed record BraintreeCurrency(string Alpha, string Numeric);

/// <summary>
/// Lookup is ordinal and case-sensitive: "USD" matches, but "usd" yields null, as do null and any
/// code not listed. A new currency needs an entry with both its alpha and numeric code.
/// </summary>
internal static class BraintreeCurrencies
{
    /// <summary>The supported currencies, each with its ISO 4217 alpha and numeric code.</summary>
    private static readonly BraintreeCurrency[] Supported =
    [
        new("AUD", "036"),
        new("BRL", "986"),
        new("CAD", "124"),
        new("CHF", "756"),
        new("CZK", "203"),
        new("DKK", "208"),
        new("EUR", "978"),
        new("GBP", "826"),
        new("HKD", "344"),
        new("ILS", "376"),
        new("JPY", "392"),
        new("MXN", "484"),
        new("NOK", "578"),
        new("NZD", "554"),
        new("PLN", "985"),
        new("SEK", "752"),
        new("SGD", "702"),
        new("THB", "764"),
        new("USD", "840"),
        new("ZAR", "710"),
    ];

    /// <summary>The supported currency for an alpha code, or <see langword="null"/>.</summary>
    public static BraintreeCurrency? FromAlpha(string? alpha) =>
        Supported.FirstOrDefault(c => string.Equals(c.Alpha, alpha, StringComparison.Ordinal));
}
