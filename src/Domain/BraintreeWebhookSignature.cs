using System.Security.Cryptography;
using System.Text;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>
/// Verifies the signature on an incoming Braintree notification.
///
/// Braintree HMAC-SHA1 signs the base64 webhook payload with a key derived from
/// the merchant's private key. The payload is verified exactly as received.
///
/// The public key is used only as a selector for the matching signature pair.
///
/// A signature is accepted with or without a trailing newline on the payload.
/// </summary>
internal sealed class BraintreeWebhookSignature
{
    private const int MaxPairs = 16;
    private const int MaxPayloadLength = 65_536;

    // A pair is written as the public key, a pipe, and then the signature.
    private const char PairSeparator = '&';
    private const char KeySeparator = '|';
    private const string LineFeed = "\n";

    private readonly string _publicKey;
    private readonly byte[] _hmacKey;

    public BraintreeWebhookSignature(string publicKey, string privateKey)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(publicKey);
        ArgumentException.ThrowIfNullOrWhiteSpace(privateKey);

        _publicKey = publicKey;
        // The key is computed once, as the SHA-1 digest of the private key's UTF-8 bytes.
        _hmacKey = SHA1.HashData(Encoding.UTF8.GetBytes(privateKey));
    }

    /// <summary>
    /// True when the signature was produced by Braintree for this merchant and
    /// this payload.
    /// </summary>
    public bool IsValid(string? signature, string? payload)
    {
        // Any character outside base64 and LF, such as CR or a space, rejects the payload before
        // any hashing.
        if (string.IsNullOrEmpty(signature) ||
            string.IsNullOrEmpty(payload) ||
            payload.Length > MaxPayloadLength ||
            !payload.All(IsPayloadCharacter))
        {
            return false;
        }

        var pairs = signature.Split(PairSeparator);
        if (pairs.Length > MaxPairs)
        {
            return false;
        }

        foreach (var pair in pairs)
        {
            var separator = pair.IndexOf(KeySeparator);
            // IndexOf gives -1 when there is no pipe and 0 when the public key is empty, and both
            // kinds of pair are skipped.
            if (separator <= 0 || !string.Equals(pair[..separator], _publicKey, StringComparison.Ordinal))
            {
                continue;
            }

            // The hex digest is compared in lower case.
            var received = Encoding.ASCII.GetBytes(pair[(separator + 1)..].ToLowerInvariant());
            // Only the first pair naming this public key is checked. Its result is final, and
            // later pairs are never tried.
            return Matches(received, payload) || Matches(received, payload + LineFeed);
        }

        return false;
    }

    private static bool IsPayloadCharacter(char character) =>
        char.IsAsciiLetterOrDigit(character) ||
        character is '+' or '/' or '=' or '\n';

    private bool Matches(byte[] expected, string signed)
    {
        // ToHexString gives upper case, so it is lowered to match the received digest.
        // FixedTimeEquals returns false when the lengths differ.
        var expectedHex = Encoding.ASCII.GetBytes(Convert.ToHexString(
            HMACSHA1.HashData(_hmacKey, Encoding.UTF8.GetBytes(signed))).ToLowerInvariant());
        return CryptographicOperations.FixedTimeEquals(expectedHex, expected);
    }
}
