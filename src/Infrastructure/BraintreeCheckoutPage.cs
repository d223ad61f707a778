/*
 * Builds a checkout HTML page as UTF-8 bytes that hosts the Braintree Drop-in UI. The client
 * token, Drop-in options JSON, return URL and query parameter names are HTML-encoded into data
 * attributes on the main element. The inline script reads those attributes and creates the
 * Drop-in. Once the buyer pays, it sends the browser back to the return URL, with the nonce and
 * any device data added as query parameters. The visible texts come from BraintreeCheckoutTexts
 * for the view's language.
 */
using System.Net;
using System.Text;
using Renrelia.Hostpanel.Plugins.Braintree.Application;
using Renrelia.Hostpanel.Plugins.Braintree.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Braintree.Domain;

namespace Renrelia.Hostpanel.Plugins.Braintree.Infrastructure;

internal sealed class BraintreeCheckoutPage : IBraintreeCheckoutPage
{
    /// <summary>
    /// The button stays disabled until the Drop-in is created and again while a payment method is
    /// requested, which blocks double submits. A request error re-enables it so the buyer can
    /// retry, while a create error only reveals the failure paragraph.
    /// </summary>
    private const string Script = """
        (function () {
          var root = document.getElementById('checkout');
          var button = document.getElementById('pay');
          var failure = document.getElementById('failure');
          function fail() { failure.hidden = false; }
          var options = JSON.parse(root.dataset.options);
          options.authorization = root.dataset.token;
          options.container = '#dropin';
          braintree.dropin.create(options, function (createError, instance) {
            if (createError) { fail(); return; }
            button.disabled = false;
            button.addEventListener('click', function () {
              button.disabled = true;
              instance.requestPaymentMethod(function (requestError, payload) {
                if (requestError) { button.disabled = false; return; }
                var target = new URL(root.dataset.return);
                target.searchParams.set(root.dataset.parameter, payload.nonce);
                if (payload.deviceData) {
                  target.searchParams.set(root.dataset.deviceParameter, payload.deviceData);
                }
                window.location.assign(target.toString());
              });
            });
          });
        }());
        """;

    public byte[] Render(BraintreeCheckoutView view)
    {
        // The lang attribute uses text.Language, which comes back from the text lookup and may
        // differ from view.Language.
        var text = BraintreeCheckoutTexts.For(view.Language);
        var html = new StringBuilder()
            .Append("<!doctype html><html lang=\"").Append(Encode(text.Language))
            .Append("\"><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width\">")
            .Append("<title>").Append(Encode(text.Title)).Append("</title></head><body>")
            .Append("<main id=\"checkout\" data-token=\"").Append(Encode(view.ClientToken))
            .Append("\" data-options=\"").Append(Encode(view.DropInOptions))
            .Append("\" data-return=\"").Append(Encode(view.ReturnUrl))
            .Append("\" data-parameter=\"").Append(Encode(BraintreeNonces.ParameterName))
            .Append("\" data-device-parameter=\"").Append(Encode(BraintreeDeviceData.ParameterName))
            .Append("\">")
            .Append("<h1>").Append(Encode(text.Title)).Append("</h1><div id=\"dropin\"></div>")
            .Append("<button id=\"pay\" type=\"button\" disabled>").Append(Encode(text.Pay)).Append("</button>")
            .Append("<p id=\"failure\" role=\"alert\" hidden>").Append(Encode(text.Failure)).Append("</p>")
            .Append("</main>");
        // When requested, the Google Pay script is added ahead of the Drop-in script.
        if (view.LoadGooglePay)
        {
            html.Append("<script src=\"").Append(BraintreeDropIn.GooglePayScriptUrl).Append("\"></script>");
        }

        // The Drop-in script comes before the inline script, which calls braintree.dropin.create
        // as soon as it runs.
        return Encoding.UTF8.GetBytes(html
            .Append("<script src=\"").Append(BraintreeDropIn.ScriptUrl).Append("\"></script>")
            .Append("<script>").Append(Script).Append("</script></body></html>")
            .ToString());
    }

    /// <summary>
    /// HtmlEncode escapes quotes, so a value cannot end its double-quoted attribute early. The
    /// browser decodes the entities again, so dataset returns the original strings and JSON.parse
    /// sees the original JSON.
    /// </summary>
    private static string Encode(string value) => WebUtility.HtmlEncode(value);
}

/// <summary>
/// Title fills both the title and the heading, Pay the button, and Failure the hidden alert
/// paragraph.
/// </summary>
internal sealed record BraintreeCheckoutText(
    string Language, string Title, string Pay, string Failure);
