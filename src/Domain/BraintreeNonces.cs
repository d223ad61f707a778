using System.Linq;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>
/// What can stand in for a Braintree <c>payment_method_nonce</c>. The nonce is outside the panel's
/// control, so the check is an upper bound plus the token alphabet.
/// </summary>
internal static class BraintreeNonces
{
	/// <summary>The form field Drop-in posts the nonce under.</summary>
	public const string ParameterName = "payment_method_nonce";

	/// <summary>The longest nonce accepted.</summary>
	public const int MaxLength = 200;

	/// <summary>
	/// Letters, digits, '-', '_' and '.' only. Any other character, whitespace included, refuses
	/// the whole nonce rather than being trimmed.
	/// </summary>
	public static bool IsWellFormed(string? value) => value is { Length: > 0 and <= MaxLength } && value.All(IsTokenCharacter);

	private static bool IsTokenCharacter(char character) => character is (>= '0' and <= '9') or (>= 'A' and <= 'Z') or (>= 'a' and <= 'z') or '-' or '_' or '.';
}
