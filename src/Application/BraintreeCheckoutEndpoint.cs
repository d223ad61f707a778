using Renrelia.Hostpanel.Plugins.Braintree.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Braintree.Domain;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;

namespace Renrelia.Hostpanel.Plugins.Braintree.Application;

/// <summary>
/// Serves the hosted checkout page at <c>/checkout?order=&lt;reference&gt;</c>. The reference is a
/// lookup key into the pending-order store.
/// Unknown and malformed references are all reported the same way — the page exists only
/// to carry a payment forward, so there is nothing to distinguish.
/// </summary>
internal sealed class BraintreeCheckoutEndpoint
{
    private const int NotFoundStatus = 404;
    private const string OrderNotFoundCode = "order_not_found";
    private const string HtmlContentType = "text/html; charset=utf-8";

    private readonly IBraintreeApi _api;
    private readonly BraintreePendingOrderStore _orders;
    private readonly IBraintreeCheckoutPage _page;
    private readonly BraintreeCheckoutFeatures _features;

    public BraintreeCheckoutEndpoint(
        IBraintreeApi api,
        BraintreePendingOrderStore orders,
        IBraintreeCheckoutPage page,
        BraintreeCheckoutFeatures features)
    {
        _api = api;
        _orders = orders;
        _page = page;
        _features = features;
    }

    public async Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct)
    {
        // Wrong area, method or route gets the same 404 and code as an unknown order, so the reply
        // never shows which check failed.
        if (call.Area != PluginArea.Public
            || call.Method != PluginRouteMethod.Get
            || call.Route != BraintreeRoutes.CheckoutRoute)
        {
            return PluginReply.Problem(NotFoundStatus, OrderNotFoundCode);
        }

        // Only the first "order" value counts. With no such parameter, null goes to IsValid.
        var reference = call.Query.TryGetValue(BraintreeRoutes.OrderParameter, out var values)
            ? values.FirstOrDefault() : null;
        if (!BraintreeOrderReferences.IsValid(reference))
        {
            return PluginReply.Problem(NotFoundStatus, OrderNotFoundCode);
        }

        var order = await _orders.FindAsync(reference, ct);
        if (order is null)
        {
            return PluginReply.Problem(NotFoundStatus, OrderNotFoundCode);
        }

        // An order in a currency that isn't supported is treated as not-found.
        if (BraintreeCurrencies.FromAlpha(order.Currency) is not { } currency)
        {
            return PluginReply.Problem(NotFoundStatus, OrderNotFoundCode);
        }

        // Requested only after every check passes, so unknown or unsupported orders never cost a
        // Braintree API call.
        var clientToken = await _api.CreateClientTokenAsync(ct);
        var dropInOptions = BraintreeDropInOptions.Build(
            _features, order.AmountMinor, currency, call.Language);
        var html = _page.Render(new BraintreeCheckoutView(
            clientToken, order.ReturnUrl, call.Language, dropInOptions, _features.GooglePay));

        return PluginReply.Raw(200, html, HtmlContentType);
    }
}

/// <summary>
/// Everything the page needs to start Drop-in for one order. LoadGooglePay comes straight from the
/// configured features.
/// </summary>
internal sealed record BraintreeCheckoutView(
    string ClientToken,
    string ReturnUrl,
    string Language,
    string DropInOptions,
    bool LoadGooglePay);
