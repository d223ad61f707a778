using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>
/// A Braintree webhook notification with its signed payload already opened.
/// </summary>
/// <remarks>
/// The kind is read out of the opened payload, not out of anything sent beside
/// the signature.
/// </remarks>
/// <param name="Kind">
/// What happened — the notification's <c>kind</c>, such as
/// <c>transaction_settled</c> or <c>subscription_went_past_due</c>.
/// </param>
/// <param name="OrderId">
/// The merchant order id Braintree recorded against the transaction, present when
/// the payload has one to give.
/// </param>
internal sealed record BraintreeWebhookNotification(string Kind, string? OrderId);

/// <summary>
/// Reads the XML Braintree signs, after it has been base64-decoded.
/// </summary>
internal static class BraintreeWebhookPayload
{
    /// <summary>
    /// Past this many characters the XML reader throws XmlException, and the catch below turns that
    /// into null.
    /// </summary>
    private const long MaxDocumentCharacters = 262_144;
    private const string NotificationElement = "notification";
    private const string KindElement = "kind";
    private const string SubjectElement = "subject";
    private const string TransactionElement = "transaction";
    private const string OrderIdElement = "order-id";

    /// <summary>
    /// Reads a base64 payload into the notification it carries, or
    /// <see langword="null"/> when it carries none the plugin can name.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A payload that does not decode, or is not a notification document, gives
    /// <see langword="null"/>.
    /// </para>
    /// <para>
    /// The base64 string may have line breaks inside it; they are removed before
    /// decoding.
    /// </para>
    /// </remarks>
    public static BraintreeWebhookNotification? Parse(string payload)
    {
        ArgumentNullException.ThrowIfNull(payload);

        string document;
        try
        {
            // Bytes that are not valid UTF-8 become replacement characters here rather than
            // throwing.
            document = Encoding.UTF8.GetString(Convert.FromBase64String(
                payload.Replace("\n", string.Empty, StringComparison.Ordinal)));
        }
        catch (FormatException)
        {
            return null;
        }

        // With DTDs prohibited and no resolver, any DOCTYPE throws XmlException, so no entity is
        // expanded and nothing outside the payload is fetched.
        var settings = new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Prohibit,
            XmlResolver = null,
            MaxCharactersInDocument = MaxDocumentCharacters,
        };

        try
        {
            using var text = new StringReader(document);
            using var reader = XmlReader.Create(text, settings);
            var root = XDocument.Load(reader).Root;
            // Only the local name is compared, so a notification root in any namespace is
            // accepted.
            if (root is null || root.Name.LocalName != NotificationElement)
            {
                return null;
            }

            var kind = root.Element(KindElement)?.Value.Trim();
            if (string.IsNullOrEmpty(kind))
            {
                return null;
            }

            // The first transaction anywhere under subject supplies the order id. A blank or
            // missing one still yields a notification, with a null order id.
            var orderId = root.Element(SubjectElement)
                ?.Descendants(TransactionElement)
                .FirstOrDefault()
                ?.Element(OrderIdElement)
                ?.Value.Trim();

            return new BraintreeWebhookNotification(
                kind,
                string.IsNullOrEmpty(orderId) ? null : orderId);
        }
        catch (FormatException)
        {
            return null;
        }
        catch (XmlException)
        {
            return null;
        }
    }
}
