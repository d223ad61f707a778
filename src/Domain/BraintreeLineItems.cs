using System.Collections.Generic;
using System.Linq;
using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>
/// What can be handed to Braintree as the transaction's statement breakdown. The lines must total the
/// charged amount exactly; when they do not, the breakdown is dropped - the amount is never altered.
/// </summary>
internal static class BraintreeLineItems
{
	public const int MaxNameLength = 35;

	public const int MaxLines = 50;

	/// <returns>The lines, or null — not a refusal — when they cannot account for the charge.</returns>
	public static IReadOnlyList<BraintreeLineItem>? From(IReadOnlyList<PaymentInvoiceLine>? lines, long amountMinor)
	{
		// No lines, or more than MaxLines, drop the breakdown.
		if (lines is not { Count: > 0 and <= MaxLines })
		{
			return null;
		}

		var items = new List<BraintreeLineItem>(lines.Count);
		var total = 0L;
		foreach (var line in lines)
		{
			// One unusable line drops the whole breakdown instead of sending the rest.
			var item = Read(line);
			if (item is null)
			{
				return null;
			}

			// A sum past a long's range is refused whole rather than sent overflowed.
			try
			{
				total = checked(total + item.TotalMinor());
			}
			catch (OverflowException)
			{
				return null;
			}

			items.Add(item);
		}

		// 2 × 500 plus 1 × 250 is 1250, accepted only when amountMinor is exactly 1250.
		return total == amountMinor ? items : null;
	}

	private static BraintreeLineItem? Read(PaymentInvoiceLine? line)
	{
		// The range check keeps the int cast below lossless, and a fractional quantity such as 1.5
		// is refused. So is a zero or negative unit amount.
		if (line is null || line.Quantity is < 1 or > int.MaxValue || decimal.Truncate(line.Quantity) != line.Quantity || line.UnitAmountMinor <= 0)
		{
			return null;
		}

		var name = Name(line.Description);
		return name.Length == 0 ? null : new BraintreeLineItem(name, (int)line.Quantity, line.UnitAmountMinor);
	}

	/// <summary>
	/// The cap at MaxNameLength can end on a space, hence the second trim. A name left empty after
	/// cleaning refuses its line.
	/// </summary>
	private static string Name(string? description) =>
		BraintreeText.Truncate(new string((description ?? string.Empty).Where(character => !char.IsControl(character)).ToArray()).Trim(), MaxNameLength).TrimEnd();
}
