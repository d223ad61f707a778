using System.Collections.Generic;
using System.Text;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>
/// The urlencoded form Drop-in posts to the checkout route, read into its named fields.
/// </summary>
internal static class BraintreeFormBody
{
	public const string MediaType = "application/x-www-form-urlencoded";

	private const int MaxFields = 16;

	/// <summary>The fields of a well formed urlencoded body; a malformed one is null, never half read.</summary>
	public static IReadOnlyDictionary<string, string>? Parse(ReadOnlyMemory<byte> body)
	{
		string content;
		try
		{
			// The second argument makes invalid bytes throw instead of becoming replacement
			// characters.
			content = new UTF8Encoding(false, true).GetString(body.Span);
		}
		catch (DecoderFallbackException)
		{
			// Not valid UTF-8: the body is refused whole.
			return null;
		}

		// Empty pairs from "&&" or a trailing '&' are not counted against MaxFields.
		var pairs = content.Split('&', StringSplitOptions.RemoveEmptyEntries);
		if (pairs.Length > MaxFields)
		{
			return null;
		}

		var fields = new Dictionary<string, string>(StringComparer.Ordinal);
		foreach (var pair in pairs)
		{
			// A pair without '=' is read as a name with an empty value.
			var delimiter = pair.IndexOf('=');
			var name = Decode(delimiter < 0 ? pair : pair[..delimiter]);
			var value = Decode(delimiter < 0 ? string.Empty : pair[(delimiter + 1)..]);
			// When a name repeats, the first occurrence wins.
			fields.TryAdd(name, value);
		}

		return fields;
	}

	/// <summary>Whether a request's content type names the urlencoded form regardless of its parameters.</summary>
	public static bool IsForm(string? contentType) =>
		contentType is not null
		&& string.Equals((contentType.IndexOf(';') is var cut and >= 0 ? contentType[..cut] : contentType).Trim(), MediaType, StringComparison.OrdinalIgnoreCase);

	/// <summary>
	/// '+' becomes a space before unescaping, so an escaped "%2B" still decodes to a literal plus.
	/// </summary>
	private static string Decode(string component) => Uri.UnescapeDataString(component.Replace('+', ' '));
}
