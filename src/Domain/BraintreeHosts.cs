/*
 * Maps the configured mode to the GraphQL endpoint of Braintree's sandbox or live gateway; a value
 * outside the two modes throws rather than falling back to either.
 */
using Renrelia.Hostpanel.Plugins.Braintree.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>Where the gateway's API lives per mode.</summary>
internal static class BraintreeHosts
{
	private const string SandboxEndpoint = "https://payments.sandbox.braintree-api.com/graphql";
	private const string LiveEndpoint = "https://payments.braintree-api.com/graphql";

	/// <summary>
	/// A new Uri is built from the constant on each call.
	/// </summary>
	public static Uri GraphQlEndpoint(BraintreeMode mode) => mode switch
	{
		BraintreeMode.Sandbox => new Uri(SandboxEndpoint),
		BraintreeMode.Live => new Uri(LiveEndpoint),
		_ => throw new ArgumentOutOfRangeException(nameof(mode), mode, "Unknown Braintree mode.")
	};
}
