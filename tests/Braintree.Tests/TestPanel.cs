/*
 * Builds a BraintreePaymentGateway from an in-memory configuration and a BraintreeGraphQlStandIn
 * reached through PanelHttpClientFactory, then wraps it in PanelPaymentApi. OrderAsync creates a
 * payment and returns its gateway order id, which PayAsync then completes with a nonce. Count
 * reports how often an operation name appears in Braintree.Operations. LostAnswer can sit between
 * the factory and Braintree and fail a chosen call after it has been sent.
 */
using Braintree.StandIn;
using Hostpanel.Panel;
using Hostpanel.Sdk.Plugins.Payment;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Renrelia.Hostpanel.Plugins.Braintree.Application;

namespace Renrelia.Hostpanel.Plugins.Braintree.Tests;

/// <summary>
/// The plugin built as the example builds it: through its public constructor, over the panel's host
/// part and the Braintree stand-in.
/// </summary>
internal sealed class TestPanel
{
    public const string PublicKey = "sandbox_public_key";
    public const string PrivateKey = "sandbox_private_key";

    /// <summary>
    /// accountCurrency reaches only BraintreeGraphQlStandIn while the configured currency stays
    /// "USD", so passing another value makes the two disagree; likewise privateKey reaches only the
    /// configuration, while BraintreeGraphQlStandIn always gets the PrivateKey constant.
    /// </summary>
    public TestPanel(string accountCurrency = "USD", string? privateKey = PrivateKey, string? lostAnswer = null)
    {
        Braintree = new BraintreeGraphQlStandIn(PublicKey, PrivateKey, accountCurrency);
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["braintree:mode"] = "sandbox",
            ["braintree:currency"] = "USD",
            ["braintree:public_key"] = PublicKey,
            ["braintree:private_key"] = privateKey,
        }).Build();
        // With lostAnswer null the factory uses Braintree directly; otherwise every request passes
        // through LostAnswer first.
        Gateway = new BraintreePaymentGateway(configuration, NullLogger<BraintreePaymentGateway>.Instance,
            new PanelHttpClientFactory(lostAnswer is null ? Braintree : new LostAnswer(Braintree, lostAnswer)), new InMemoryPluginStore(TimeProvider.System));
        Host = new PanelPaymentApi(Gateway);
    }

    public BraintreeGraphQlStandIn Braintree { get; }

    public BraintreePaymentGateway Gateway { get; }

    public PanelPaymentApi Host { get; }

    public async Task<string> OrderAsync(long amountMinor = 2500) =>
        (await Gateway.CreatePaymentAsync(new PaymentInstruction("INV-1001", amountMinor, "https://panel.example/billing/return",
            "Ana Maria de Souza", "ana@example.com"), CancellationToken.None)).GatewayOrderId;

    public Task<GatewayPaymentStatus> PayAsync(string reference, string? nonce = null) =>
        Gateway.CompleteAsync(reference, new Dictionary<string, string>
        {
            ["payment_method_nonce"] = nonce ?? Braintree.IssueNonce(),
        }, CancellationToken.None);

    /// <summary>
    /// Matches exact names and returns 0 for an operation never sent.
    /// </summary>
    public int Count(string operation) => Braintree.Operations.Count(name => name == operation);
}

/// <summary>Passes every request on to Braintree, and loses the answer to the operation named.</summary>
internal sealed class LostAnswer(BraintreeGraphQlStandIn braintree, string operation) : DelegatingHandler(braintree)
{
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        // The request is forwarded before the check, so Braintree still handles it and only the
        // caller sees the failure.
        var answer = await base.SendAsync(request, ct);
        // A plain substring test on the JSON body, so it matches only when the body has no space
        // between "operationName": and the name.
        return (await request.Content!.ReadAsStringAsync(ct)).Contains($"\"operationName\":\"{operation}\"")
            ? throw new HttpRequestException("The answer was lost.")
            : answer;
    }
}
