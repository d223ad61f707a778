using Renrelia.Hostpanel.Plugins.Braintree.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Braintree.Domain.Exceptions;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>The words a mode setting may hold; an unset or empty field is sandbox.</summary>
internal static class BraintreeModes
{
	/// <summary>
	/// Matching is exact and case-sensitive, so "Live" or " sandbox" throws rather than being read
	/// as either mode.
	/// </summary>
	public const string SandboxWord = "sandbox";

	public const string LiveWord = "live";

	/// <exception cref="BraintreeRefusalException">Any other value - never guessed.</exception>
	public static BraintreeMode Read(string? raw) => raw switch
	{
		null or "" or SandboxWord => BraintreeMode.Sandbox,
		LiveWord => BraintreeMode.Live,
		_ => throw new BraintreeRefusalException(BraintreeFailureKind.SettingInvalid, $"Braintree: the mode setting must be '{SandboxWord}' or '{LiveWord}'.")
	};
}
