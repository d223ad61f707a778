using System.Net;
using System.Text;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;

namespace Renrelia.Hostpanel.Plugins.Braintree.Tests;

/// <summary>The plugin's two public routes: the checkout page and Braintree's webhook.</summary>
public sealed class CheckoutAndWebhookTests
{
    private const string Form = "application/x-www-form-urlencoded";

    private readonly TestPanel _panel = new();

    [Fact]
    public async Task CheckoutPageStartsDropInWithATokenAndTheOrdersOptions()
    {
        var reply = await CheckoutAsync(await _panel.OrderAsync(), "en-US");
        var html = Encoding.UTF8.GetString(reply.Body);

        Assert.Equal((200, "text/html; charset=utf-8"), (reply.Status, reply.ContentType));
        Assert.Matches("data-token=\"[^\"]+\"", html);
        // The request language "en-US" becomes the Drop-in locale "en_US", which is HTML-encoded
        // because it sits inside an attribute.
        Assert.Contains("data-options=\"" + WebUtility.HtmlEncode("{\"locale\":\"en_US\"}") + "\"", html);
        Assert.Contains("<title>Pay your invoice</title>", html);
        Assert.Equal(1, _panel.Count("CreateClientToken"));
    }

    [Fact]
    public async Task CheckoutPageSpeaksTheBuyersLanguage()
    {
        var html = Encoding.UTF8.GetString((await CheckoutAsync(await _panel.OrderAsync(), "ru-RU")).Body);

        // "ru-RU" gives the page language "ru", the Russian title and the locale "ru_RU".
        Assert.Contains("<html lang=\"ru\">", html);
        Assert.Contains("<title>Оплата счёта</title>", html);
        Assert.Contains(WebUtility.HtmlEncode("\"locale\":\"ru_RU\""), html);
    }

    /// <summary>
    /// The first reference is well shaped, but no order exists for it; the second holds a space, so
    /// it is malformed. Neither may send any operation to Braintree.
    /// </summary>
    [Theory]
    [InlineData("INV-1001.abcdefghijklmnopqrstuv")]
    [InlineData("INV 1001")]
    public async Task CheckoutPageForAnUnknownOrMalformedReferenceIsNotFoundWithoutAskingBraintree(string reference)
    {
        var reply = await CheckoutAsync(reference, "en");

        Assert.Equal((404, "order_not_found"), (reply.Status, reply.Code));
        Assert.Empty(_panel.Braintree.Operations);
    }

    [Fact]
    public async Task VerifiedNotificationHasThePanelReadItsOrder()
    {
        var reference = await _panel.OrderAsync();
        var paid = await _panel.PayAsync(reference);
        var notification = _panel.Braintree.Notify("transaction_settled", paid.TransactionId!);

        var reply = await WebhookAsync(Form, FormOf(notification));

        Assert.Equal((200, "OK"), (reply.Status, Encoding.UTF8.GetString(reply.Body)));
        // The read the panel recorded must equal the status PayAsync returned for the same order.
        Assert.Equal(paid, _panel.Host.Reads[reference]);
    }

    [Fact]
    public async Task NotificationNamingNoOrderOfThePluginIsReceivedWithoutARead()
    {
        // A validly signed notification that names no transaction is still acknowledged with 200,
        // but no order is read.
        var reply = await WebhookAsync(Form, Signed("<notification><kind>check</kind></notification>"));

        Assert.Equal(200, reply.Status);
        Assert.Empty(_panel.Host.Reads);
    }

    [Fact]
    public async Task WebhookRefusesWhatItCannotVerifyOrRead()
    {
        var payload = Convert.ToBase64String(Encoding.UTF8.GetBytes("<notification><kind>check</kind></notification>"));
        // The forged signature has the right shape: the public key, an escaped '|' and 40 hex
        // digits, the length of an HMAC-SHA1. Only its value is wrong.
        var forged = $"bt_signature={TestPanel.PublicKey}%7C{new string('0', 40)}&bt_payload={Uri.EscapeDataString(payload)}";

        Assert.Equal((403, "invalid_signature"), Problem(await WebhookAsync(Form, forged)));
        // A body missing bt_payload is refused as invalid_body, while a JSON body is refused by
        // its content type before any parsing.
        Assert.Equal((400, "invalid_body"), Problem(await WebhookAsync(Form, "bt_signature=x")));
        Assert.Equal((415, "unsupported_media_type"), Problem(await WebhookAsync("application/json", "{}")));
        // This payload is signed correctly, but its root is not a notification element.
        Assert.Equal((400, "invalid_payload"), Problem(await WebhookAsync(Form, Signed("<other/>"))));
        Assert.Empty(_panel.Host.Reads);
    }

    private static (int, string?) Problem(PluginReply reply) => (reply.Status, reply.Code);

    private string Signed(string document)
    {
        var payload = Convert.ToBase64String(Encoding.UTF8.GetBytes(document));
        return FormOf((_panel.Braintree.Sign(payload), payload));
    }

    private static string FormOf((string Signature, string Payload) signed) =>
        $"bt_signature={Uri.EscapeDataString(signed.Signature)}&bt_payload={Uri.EscapeDataString(signed.Payload)}";

    private Task<PluginReply> CheckoutAsync(string reference, string language) =>
        _panel.Gateway.HandleAsync(new PluginCall(PluginArea.Public, PluginRouteMethod.Get, "/checkout",
            new Dictionary<string, string[]> { ["order"] = [reference] }, language, null, default, _panel.Host), CancellationToken.None);

    private Task<PluginReply> WebhookAsync(string contentType, string body) =>
        _panel.Gateway.HandleAsync(new PluginCall(PluginArea.Public, PluginRouteMethod.Post, "/webhook",
            new Dictionary<string, string[]>(), "en", contentType, Encoding.UTF8.GetBytes(body), _panel.Host), CancellationToken.None);
}
