using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace Renrelia.Hostpanel.Plugins.Braintree.Infrastructure;

/// <summary>The localised checkout surface, read from the plugin manifest embedded in the assembly.</summary>
internal static class BraintreeCheckoutTexts
{
    /// <summary>The language English resolves with, and the one every other language falls back to.</summary>
    public const string DefaultLanguage = "en";

    /// <summary>The manifest resource name.</summary>
    public const string ManifestResourceName = "plugin.json";

    /// <summary>The <c>locales</c> member carrying the host's checkout keys.</summary>
    private const string LocalesMember = "locales";

    /// <summary>The key of the heading above the form.</summary>
    public const string TitleKey = "checkout.title";

    /// <summary>The key of the pay button.</summary>
    public const string PayKey = "checkout.pay";

    /// <summary>The key of the line shown when the transaction is refused.</summary>
    public const string FailureKey = "checkout.failure";

    /// <summary>One row per language, each holding that language's texts.</summary>
    private static readonly Lazy<Dictionary<string, Dictionary<string, string>>> Loaded =
        new(Read);

    /// <summary>Resolves the texts for a BCP-47 tag, falling back to English.</summary>
    /// <param name="language">The tag the host resolved.</param>
    /// <returns>The checkout texts for the closest available language.</returns>
    /// <exception cref="KeyNotFoundException">
    /// A locale omits one of the three checkout keys.
    /// </exception>
    public static BraintreeCheckoutText For(string language)
    {
        // A tag collapses to its first two letters: fi-FI is fi.
        string primary = language.Length >= 2 ? language[..2].ToLowerInvariant() : string.Empty;
        // Loaded.Value runs Read once, and Lazy caches any exception it throws, so a broken
        // manifest fails every later call the same way. A tag shorter than two letters, or one
        // with no locale, resolves to "en". If the manifest has no "en" locale, the next line
        // throws.
        string resolved = Loaded.Value.ContainsKey(primary) ? primary : DefaultLanguage;
        Dictionary<string, string> locale = Loaded.Value[resolved];

        // There is no per-key fallback to English: a resolved locale missing any of the three keys
        // throws here.
        return new BraintreeCheckoutText(resolved, locale[TitleKey], locale[PayKey], locale[FailureKey]);
    }

    /// <summary>Reads the <c>locales</c> member out of the embedded manifest.</summary>
    /// <returns>Each language mapped to its checkout texts.</returns>
    /// <exception cref="InvalidOperationException">The manifest is not embedded in the assembly.</exception>
    private static Dictionary<string, Dictionary<string, string>> Read()
    {
        using Stream stream = typeof(BraintreeCheckoutTexts).Assembly.GetManifestResourceStream(ManifestResourceName)
            ?? throw new InvalidOperationException("The plugin manifest is not embedded in the assembly.");

        using JsonDocument document = JsonDocument.Parse(stream);
        // The comparison is ordinal, so locale names in the manifest must be lowercase two-letter
        // codes to match the lowered prefix. A later duplicate name overwrites an earlier one.
        var locales = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);

        foreach (JsonProperty locale in document.RootElement.GetProperty(LocalesMember).EnumerateObject())
        {
            // Values that are not strings are dropped, so a key given as a number counts as
            // missing in For. Duplicate names within one locale make ToDictionary throw.
            locales[locale.Name] = locale.Value.EnumerateObject()
                .Where(text => text.Value.ValueKind == JsonValueKind.String)
                .ToDictionary(text => text.Name, text => text.Value.GetString() ?? string.Empty);
        }

        return locales;
    }
}
