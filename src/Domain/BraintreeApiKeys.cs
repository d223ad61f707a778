using System.Linq;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>
/// What a payment needs to know about a Braintree API key.
///
/// Braintree authenticates with a key pair: the public key names the merchant, the private key
/// proves it. Both travel on every request — one as the HTTP Basic user, the other as its
/// password — and both are secrets, though deliberately at different sensitivity: the private
/// key is the password to the payment-provider account and, once leaked, is what lets an
/// attacker move money.
///
/// <b>What is checked here, before the key is ever sent.</b> <c>BraintreeClientOptions</c>
/// runs both keys through this, on construction — so a key that is the wrong length, or carries
/// a stray space from a botched copy-paste, stops the operation at once as
/// <c>SettingInvalid</c>, with no round trip spent on an authentication failure whose cause is
/// obvious from here.
///
/// <b>What is deliberately <i>not</i> checked here.</b> This is a sanity check on the plugin's
/// input, never a classifier of the key — which environment a key is for (<c>sandbox_</c>,
/// <c>production_</c>) is <c>BraintreeMode</c>'s business, and the gateway grades the
/// pairing itself: key-pair-to-environment mismatches are rejected with
/// <c>authentication-failed</c> already.
/// </summary>
internal static class BraintreeApiKeys
{
    /// <summary>
    /// A Braintree key never outgrows this bound: every key the sandbox or production mints
    /// today measures well under half of it. Doubling gives room for key formats to lengthen
    /// without ever approaching a size that is pathology rather than a key.
    /// </summary>
    public const int MaxLength = 128;

    /// <summary>
    /// True when <paramref name="key"/> is non-empty, not longer than <see cref="MaxLength"/>,
    /// and made solely of printable ASCII (0x21–0x7E, space excluded) with no embedded colon.
    /// <para>
    /// The colon ban is load-bearing, not cosmetic: Braintree authenticates with HTTP Basic, so
    /// a key carrying one would not be "rejected as malformed" at all — it would silently shift
    /// the whole Basic-credential boundary. Rejecting it here keeps the header's serialization
    /// a pure function of two already-clean fields.
    /// </para>
    /// </summary>
    public static bool IsWellFormed(string? key) =>
        key is not null && key.Length is > 0 and <= MaxLength && key.All(c => c is > ' ' and <= '~' && c != ':');
}
