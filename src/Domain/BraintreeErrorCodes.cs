using System.Linq;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>
/// What one GraphQL error's <c>extensions.errorCode</c> has in it for the decline text. That value is
/// outside the panel's typing, so it is read only when short and made of letters, digits, '-', '_' and
/// '.'; two codes mark a refused nonce.
/// </summary>
internal static class BraintreeErrorCodes
{
	public const int MaxLength = 16;

	/// <summary>A nonce that was already used.</summary>
	public const string NonceAlreadyUsed = "91564";

	/// <summary>A nonce the gateway does not know, or one that has expired.</summary>
	public const string NonceUnknownOrExpired = "91565";

	/// <summary>
	/// Null for anything empty, longer than MaxLength or holding another character, so an odd code
	/// is treated as no code.
	/// </summary>
	public static string? Read(string? raw) => raw is { Length: > 0 and <= MaxLength } && raw.All(IsTokenCharacter)
		? raw
		: null;

	/// <summary>
	/// An exact match on the two constants. Null and any other code are false.
	/// </summary>
	public static bool IsNonceRefusal(string? code) => code is NonceAlreadyUsed or NonceUnknownOrExpired;

	private static bool IsTokenCharacter(char character) => character is (>= '0' and <= '9') or (>= 'A' and <= 'Z') or (>= 'a' and <= 'z') or '-' or '_' or '.';
}
