using System.Linq;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>
/// The device fingerprint Braintree's data collector hands over with a posted form. It is opaque, so the
/// only check it earns is a length bound and the absence of control characters.
/// </summary>
internal static class BraintreeDeviceData
{
	public const string ParameterName = "device_data";

	/// <summary>The longest value accepted.</summary>
	public const int MaxLength = 1000;

	/// <summary>
	/// Null and empty both fail. A value with any control character is refused whole, not stripped.
	/// </summary>
	public static bool IsWellFormed(string? value) => value is { Length: > 0 and <= MaxLength } && !value.Any(char.IsControl);
}
