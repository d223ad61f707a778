// The panel's part and no more: the configuration, the stand-ins, and the plugin built through its public
// constructor; then each payment job is run and its result printed.
using System.Text;
using Braintree.StandIn;
using Hostpanel.Panel;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Renrelia.Hostpanel.Plugins.Braintree.Application;

const string PublicKey = "sandbox_public_key";
const string PrivateKey = "sandbox_private_key";
const string ReturnUrl = "https://panel.example/billing/return";
var ct = CancellationToken.None;

// The account currency must match braintree:currency; the tests show that a charge from a EUR
// account for this USD setup does not count as paid.
var braintree = new BraintreeGraphQlStandIn(PublicKey, PrivateKey, "USD");
var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
{
    ["braintree:mode"] = "sandbox",
    ["braintree:currency"] = "USD",
    ["braintree:public_key"] = PublicKey,
    ["braintree:private_key"] = PrivateKey,
}).Build();
var gateway = new BraintreePaymentGateway(configuration, NullLogger<BraintreePaymentGateway>.Instance,
    new PanelHttpClientFactory(braintree), new InMemoryPluginStore(TimeProvider.System));
// The panel wraps the gateway and is passed as the last argument of each PluginCall; a verified
// webhook records its read in panel.Reads.
var panel = new PanelPaymentApi(gateway);

var health = await gateway.GetStatusAsync(ct);
Console.WriteLine($"a. currency {gateway.CurrencyCode}; health {health.Health}: {health.Message}");

var session = await Order("INV-1001", 2500);
Console.WriteLine($"b. payment {session.GatewayOrderId} at {session.RedirectUrl}");

// The page is fetched with the session's reference as the order query value; building it asks
// Braintree for one client token.
var page = await gateway.HandleAsync(new PluginCall(PluginArea.Public, PluginRouteMethod.Get, "/checkout",
    new Dictionary<string, string[]> { ["order"] = [session.GatewayOrderId] }, "en-US", null, default, panel), ct);
Console.WriteLine($"c. checkout page: {page.Status}, {page.Body.Length} bytes");

var paid = await Pay(session.GatewayOrderId);
var read = await gateway.GetStatusAsync(session.GatewayOrderId, ct);
Console.WriteLine($"d. return: {paid.State}, transaction {paid.TransactionId}, {paid.AmountMinor} in {paid.Currency}; status: {read.State}");

var walkedAway = await Order("INV-1002", 1500);
// With no payment_method_nonce the return charges nothing, so the cancel that follows finds an
// open order and cancels it.
var unpaid = await gateway.CompleteAsync(walkedAway.GatewayOrderId, new Dictionary<string, string>(), ct);
var cancel = await gateway.CancelPaymentAsync(walkedAway.GatewayOrderId, ct);
Console.WriteLine($"e. return with no nonce: {unpaid.State}; cancel: {cancel.Outcome}");

braintree.Settle(paid.TransactionId!);
var refund = await gateway.RefundAsync(new RefundInstruction(session.GatewayOrderId, paid.TransactionId, 1000, "refund-1001-1", 0), ct);
var unsettled = await Order("INV-1003", 4000);
var unsettledPaid = await Pay(unsettled.GatewayOrderId);
// INV-1003 is still unsettled, and 4000 is the whole charge, so the plugin reverses it rather than
// refunding it.
var reversal = await gateway.RefundAsync(new RefundInstruction(unsettled.GatewayOrderId, unsettledPaid.TransactionId, 4000, "refund-1003-1", 0), ct);
Console.WriteLine($"f. part refund of a settled payment: {refund}; whole refund of an unsettled one: reversal {reversal}");

var (signature, payload) = braintree.Notify("transaction_settled", paid.TransactionId!);
// Both fields are escaped because the signature contains '|' and a base64 payload may contain '+',
// '/' or '='.
var form = $"bt_signature={Uri.EscapeDataString(signature)}&bt_payload={Uri.EscapeDataString(payload)}";
var receipt = await gateway.HandleAsync(new PluginCall(PluginArea.Public, PluginRouteMethod.Post, "/webhook",
    new Dictionary<string, string[]>(), "en-US", "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(form), panel), ct);
Console.WriteLine($"g. webhook: {receipt.Status} {Encoding.UTF8.GetString(receipt.Body)}; the panel read {panel.Reads[session.GatewayOrderId].State}");

// The single line is 2 × amountMinor/2. For 2500 that is 2 × 1250 = 2500, which equals the charge,
// so the line items are kept. All the amounts used here are even.
Task<PaymentSession> Order(string number, long amountMinor) => gateway.CreatePaymentAsync(new PaymentInstruction(
    number, amountMinor, ReturnUrl, "Ana Maria de Souza", "ana@example.com", "+1 (555) 010-9999",
    [new PaymentInvoiceLine("Hosting, one month", 2, amountMinor / 2)]), ct);

Task<GatewayPaymentStatus> Pay(string reference) => gateway.CompleteAsync(reference, new Dictionary<string, string>
{
    ["payment_method_nonce"] = braintree.IssueNonce(),
    ["device_data"] = "{\"device_session_id\":\"example-session\"}",
}, ct);
