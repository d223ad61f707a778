using System.Linq;
using System.Net.Mail;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>
/// What Drop-in is told about the payer the hosting account states. A name is split into first and last
/// name, a mail is forwarded only as a bare address, and a phone only within the digit limits.
/// </summary>
internal static class BraintreeCustomers
{
	public const int MaxNameLength = 255;

	public const int MaxEmailLength = 254;

	public const int MaxPhoneDigits = 15;

	public const int MinPhoneDigits = 5;

	// The characters a phone may be written with, digits aside.
	private const string PhoneSeparators = "+-(). ";

	/// <summary>The holder's details, or null when nothing of the account survives being forwarded.</summary>
	public static BraintreeCustomerDetails? From(string? name, string? email, string? phone)
	{
		var (firstName, lastName) = SplitName(name);
		var details = new BraintreeCustomerDetails(firstName, lastName, CleanEmail(email), CleanPhone(phone));

		// Null only when all four parts were dropped, so a caller never receives an all-empty
		// record.
		return details.Email is not null || details.PhoneNumber is not null ||
		       details.FirstName is not null || details.LastName is not null
			? details
			: null;
	}

	/// <summary>
	/// Splits on any whitespace. The first word is the first name and the rest are rejoined with
	/// single spaces, so "Ana  Maria de Souza" gives "Ana" and "Maria de Souza". Each half is
	/// capped at MaxNameLength separately.
	/// </summary>
	private static (string? First, string? Last) SplitName(string? name)
	{
		// Control characters are dropped from each word, and a word left empty is dropped too.
		var words = (name ?? string.Empty)
			.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)
			.Select(word => new string(word.Where(character => !char.IsControl(character)).ToArray()))
			.Where(word => word.Length > 0)
			.ToArray();

		return words.Length switch
		{
			0 => (null, null),
			1 => (BraintreeText.Truncate(words[0], MaxNameLength), null),
			_ => (BraintreeText.Truncate(words[0], MaxNameLength),
				BraintreeText.Truncate(string.Join(' ', words.Skip(1)), MaxNameLength))
		};
	}

	private static string? CleanEmail(string? email)
	{
		// The mail is trimmed before the length check, so surrounding spaces neither count against
		// MaxEmailLength nor reach the gateway.
		var candidate = email?.Trim();

		// MailAddress.TryCreate also accepts display-name forms; only a bare address is forwarded.
		return candidate is { Length: > 0 and <= MaxEmailLength }
			&& MailAddress.TryCreate(candidate, out var parsed)
			&& string.Equals(parsed.Address, candidate, StringComparison.Ordinal)
				? candidate
				: null;
	}

	private static string? CleanPhone(string? phone)
	{
		var candidate = phone?.Trim();
		// Any character other than a digit or one of PhoneSeparators refuses the whole phone
		// rather than being stripped.
		if (string.IsNullOrEmpty(candidate) || !candidate.All(character => char.IsAsciiDigit(character) || PhoneSeparators.Contains(character)))
		{
			return null;
		}

		// Only digits count toward the limits. "+1 (555) 010-9999" has 11, and the trimmed value
		// goes on with its separators kept.
		var digits = candidate.Count(char.IsAsciiDigit);
		return digits is >= MinPhoneDigits and <= MaxPhoneDigits ? candidate : null;
	}
}
