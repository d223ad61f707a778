namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>A line for a transaction's statement breakdown, in the currency's own minor units.</summary>
internal sealed record BraintreeLineItem(string Name, int Quantity, long UnitAmountMinor)
{
	/// <summary>The line's total, computed in checked arithmetic.</summary>
	/// <exception cref="OverflowException">The total does not fit a long.</exception>
	public long TotalMinor() => checked(Quantity * UnitAmountMinor);
}
