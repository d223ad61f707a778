using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>
/// The one shape both checkout and refund accept as an <c>order_number</c> and send to Braintree as an
/// <c>orderId</c>: the order number's safe form, a dot, and a random suffix that keeps the id unique at
/// the gateway.
/// </summary>
internal static class BraintreeOrderReferences
{
	/// <summary>The most characters of an order number a reference keeps.</summary>
	public const int MaxOrderNumberLength = 64;

	/// <summary>
	/// The random segment's length in characters - 16 random bytes in unpadded base64url.
	/// </summary>
	public const int SuffixLength = 22;

	/// <summary>
	/// 16 bytes encode to 24 base64 characters ending in "==", which leaves SuffixLength 22 once
	/// trimmed.
	/// </summary>
	private const int SuffixBytes = 16;
	private const char Separator = '.';
	private const char Replacement = '-';

	/// <returns>A fresh, URL-safe suffix - sixteen random bytes in a URL-safe base64 form.</returns>
	public static string NewSuffix() =>
		Convert.ToBase64String(RandomNumberGenerator.GetBytes(SuffixBytes))
			.TrimEnd('=').Replace('+', '-').Replace('/', '_');

	/// <remarks>Only token characters survive in the order number's part; anything else becomes a hyphen.</remarks>
	/// <exception cref="ArgumentException"><paramref name="orderNumber" /> is null or blank, or the suffix is malformed.</exception>
	public static string Create(string orderNumber, string suffix)
	{
		ArgumentException.ThrowIfNullOrWhiteSpace(orderNumber);
		// base64url's '-' and '_' are both token characters here, so any NewSuffix output passes.
		if (suffix.Length != SuffixLength || !suffix.All(IsTokenCharacter))
		{
			throw new ArgumentException("The suffix is not a well formed suffix.", nameof(suffix));
		}

		// The cap applies before replacement, and the blank check above ensures at least one
		// character remains, so "INV 42" becomes "INV-42".
		var safe = new string(orderNumber.Take(MaxOrderNumberLength).Select(c => IsTokenCharacter(c) ? c : Replacement).ToArray());
		return string.Concat(safe, Separator, suffix);
	}

	/// <summary>The reference shape <see cref="Create" /> produces and both routes accept.</summary>
	public static bool IsValid([NotNullWhen(true)] string? reference)
	{
		// At least one order-number character must come before the dot.
		if (reference is null || reference.Length <= SuffixLength + 1)
		{
			return false;
		}

		// The separator is located by length, not searched for. "INV-42." plus a 22-character
		// suffix is 29 long, which puts the dot at index 6.
		var separator = reference.Length - SuffixLength - 1;
		return separator <= MaxOrderNumberLength && reference[separator] == Separator
			&& reference[..separator].All(IsTokenCharacter)
			&& reference[(separator + 1)..].All(IsTokenCharacter);
	}

	// The longest refund id accepted.
	public const int MaxRefundIdLength = 100;

	/// <summary>
	/// An identifier Braintree issued for a refund: token characters plus '.' and ':'.
	/// </summary>
	public static bool IsValidRefundId(string? refundId) =>
		refundId is { Length: > 0 and <= MaxRefundIdLength }
		&& refundId.All(c => IsTokenCharacter(c) || c is '.' or ':');

	/// <summary>
	/// '.' is not a token character here, so the separator is the only dot a valid reference holds.
	/// </summary>
	private static bool IsTokenCharacter(char character) => character is (>= '0' and <= '9') or (>= 'A' and <= 'Z') or (>= 'a' and <= 'z') or '_' or Replacement;
}
