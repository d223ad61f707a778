using System.Text;

using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Host;

using Renrelia.Hostpanel.Plugins.Braintree.Domain;

using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Braintree.Application;

/// <summary>
/// Takes the merchant's webhook from Braintree, checks its signature, and hands its order id to
/// the panel so the payment is asked about again at the gateway.
/// </summary>
/// <param name="signature">Checks the signed pair the notification arrives in.</param>
/// <param name="logger">Where a notification that is not read is recorded.</param>
internal sealed class BraintreeWebhookEndpoint(BraintreeWebhookSignature signature,
                                               ILogger logger)
{
    /// <summary>The status Braintree expects as the receipt of a delivered notification.</summary>
    private const int OkStatus = 200;

    /// <summary>The status of a notification whose body lacks one of its parts.</summary>
    private const int BadRequestStatus = 400;

    /// <summary>The status of a notification whose signature does not verify.</summary>
    private const int ForbiddenStatus = 403;

    /// <summary>The status of a notification aimed at a route this plugin does not have.</summary>
    private const int NotFoundStatus = 404;

    /// <summary>The status of a notification in a body the plugin does not read.</summary>
    private const int UnsupportedMediaTypeStatus = 415;

    /// <summary>The route this plugin answers on, as it is declared.</summary>
    private const string Route = BraintreeRoutes.WebhookRoute;

    /// <summary>The message code of a notification aimed at a route this plugin does not have.</summary>
    private const string NotFoundCode = "not_found";

    /// <summary>The message code of a notification in a body the plugin does not read.</summary>
    private const string UnsupportedMediaTypeCode = "unsupported_media_type";

    /// <summary>The message code of a notification that names no notification at all.</summary>
    private const string InvalidBodyCode = "invalid_body";

    /// <summary>The message code of a notification that could not be shown to be Braintree's.</summary>
    private const string InvalidSignatureCode = "invalid_signature";

    /// <summary>The message code of a notification that cannot be read as a notification.</summary>
    private const string InvalidPayloadCode = "invalid_payload";

    /// <summary>The form field the notification signature arrives under.</summary>
    private const string SignatureField = "bt_signature";

    /// <summary>The form field the notification itself arrives under.</summary>
    private const string PayloadField = "bt_payload";

    /// <summary>The body of the receipt.</summary>
    private static readonly byte[] AcceptedBody = Encoding.UTF8.GetBytes("OK");

    /// <summary>The content type the receipt is sent under.</summary>
    private const string PlainTextContentType = "text/plain; charset=utf-8";

    /// <summary>
    /// Answers the webhook route, or turns anything else away.
    /// </summary>
    /// <remarks>
    /// A notification is checked before the order it names is asked about. A verified notification
    /// that names no order of this plugin is still received rather than turned away, so Braintree
    /// does not deliver it again.
    /// </remarks>
    /// <param name="call">The request that reached the plugin.</param>
    /// <param name="ct">The token that stops the work.</param>
    /// <returns>The receipt, or the answer a bad request is given.</returns>
    public async Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct)
    {
        // Braintree posts to the public callback route, beside the checkout page. Anything outside
        // that area, method and route gets a 404 before its body is looked at.
        if (call.Area != PluginArea.Public
        || call.Method != PluginRouteMethod.Post
        || call.Route != Route)
            return PluginReply.Problem(NotFoundStatus, NotFoundCode);

        // Only a form body is read, since the signature and payload arrive as the form fields
        // bt_signature and bt_payload.
        if (!BraintreeFormBody.IsForm(call.ContentType))
            return PluginReply.Problem(UnsupportedMediaTypeStatus, UnsupportedMediaTypeCode);

        var fields = BraintreeFormBody.Parse(call.Body);

        // Without both fields there is nothing to verify, so this is refused before any signature
        // work.
        if (fields is null
        || !fields.TryGetValue(SignatureField, out var header)
        || !fields.TryGetValue(PayloadField, out var payload))
            return PluginReply.Problem(BadRequestStatus, InvalidBodyCode);

        // The signature is checked over the raw payload before it is parsed. Nothing from an
        // unverified notification is read or acted upon.
        if (!signature.IsValid(header, payload))
        {
            logger.LogWarning("A Braintree webhook with a signature that does not verify was refused");

            return PluginReply.Problem(ForbiddenStatus, InvalidSignatureCode);
        }

        // Parsing happens only after verification. A verified payload that cannot be read is still
        // a 400.
        var notification = BraintreeWebhookPayload.Parse(payload);

        if (notification is null)
            return PluginReply.Problem(BadRequestStatus, InvalidPayloadCode);

        // The notification never marks an order paid itself. It only has the panel ask the gateway
        // again, and only for an id that passes IsValid on a host offering the payment API.
        if (notification.OrderId is { } orderId
        && BraintreeOrderReferences.IsValid(orderId)
        && call.Host is IPluginHostPaymentApi payments)
            await payments.RequestOrderReadAsync(orderId, ct);
        else
            logger.LogInformation("A Braintree webhook of kind {Kind} names no payment of this plugin",
                                  notification.Kind);

        // Every verified, readable notification gets 200, including one naming no order here, so
        // Braintree does not deliver it again.
        return PluginReply.Raw(OkStatus, AcceptedBody, PlainTextContentType);
    }
}
