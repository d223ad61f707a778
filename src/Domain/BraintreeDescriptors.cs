using System.Linq;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>A Braintree merchant descriptor form check.</summary>
internal static class BraintreeDescriptors
{
	public const int MaxNameLength = 22;

	public const int MinNameLength = 3;

	private const char Separator = '*';

	/// <summary>
	/// "ACME*HOSTING" passes, while "*ACME", "ACME*" and "A*B*C" fail. IndexOf gives -1 when there
	/// is no separator, and the "&gt; 0" test refuses that too.
	/// </summary>
	public static bool IsWellFormedName(string? value) =>
		// Exactly one separator, with something on either side of it.
		value is { Length: >= MinNameLength and <= MaxNameLength }
		&& value.All(IsPrintable)
		&& value.IndexOf(Separator) is var position and > 0
		&& position < value.Length - 1
		&& value.IndexOf(Separator, position + 1) < 0;

	private static bool IsPrintable(char character) => character is >= ' ' and <= '~';
}
