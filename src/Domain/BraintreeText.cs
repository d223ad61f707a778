namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>Small text rulings shared across the domain.</summary>
internal static class BraintreeText
{
	/// <summary>The prefix of at most <paramref name="maxLength" /> characters, never splitting a pair.</summary>
	public static string Truncate(string value, int maxLength)
	{
		if (value.Length <= maxLength)
		{
			return value;
		}

		// When the last kept character would be a high surrogate it is dropped too, so the result
		// can be one shorter than maxLength.
		var cut = char.IsHighSurrogate(value[maxLength - 1]) ? maxLength - 1 : maxLength;
		return value[..cut];
	}
}
