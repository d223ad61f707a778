using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.Braintree.Domain;
using Renrelia.Hostpanel.Plugins.Braintree.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Braintree.Domain.Exceptions;

namespace Renrelia.Hostpanel.Plugins.Braintree.Tests;

/// <summary>The payment jobs, through the plugin as the panel builds it, and the branches they rest on.</summary>
public sealed class PaymentJobsTests
{
    private static readonly CancellationToken None = CancellationToken.None;

    [Fact]
    public async Task CurrencyAndHealthCheckAnswerForTheConfiguredAccount()
    {
        var panel = new TestPanel();

        var health = await panel.Gateway.GetStatusAsync(None);

        // "840" is the ISO 4217 numeric code of the configured USD.
        Assert.Equal("840", panel.Gateway.CurrencyCode);
        Assert.Equal(PluginHealth.Healthy, health.Health);
    }

    [Fact]
    public async Task HealthCheckReportsKeysBraintreeRejectsAndASettingMissing()
    {
        var rejected = await new TestPanel(privateKey: "another_private_key").Gateway.GetStatusAsync(None);
        var missing = await new TestPanel(privateKey: null).Gateway.GetStatusAsync(None);

        Assert.Equal((PluginHealth.Unhealthy, "Braintree rejected the keys for the Sandbox environment."), (rejected.Health, rejected.Message));
        Assert.Equal((PluginHealth.Unhealthy, "Braintree: the 'private_key' setting is empty."), (missing.Health, missing.Message));
    }

    [Fact]
    public async Task CreatePaymentKeepsTheOrderAndSendsTheBuyerToTheCheckout()
    {
        var panel = new TestPanel();

        var session = await panel.Gateway.CreatePaymentAsync(
            new PaymentInstruction("INV 1001", 2500, "https://panel.example/billing/return?x=1"), None);

        Assert.StartsWith("INV-1001.", session.GatewayOrderId);
        Assert.True(BraintreeOrderReferences.IsValid(session.GatewayOrderId));
        // The buyer is sent to the plugin's own checkout route for the order, not to the return
        // URL, and an http return URL is refused.
        Assert.Equal("https://panel.example/api/plugins/braintree/callback/checkout?order=" + session.GatewayOrderId, session.RedirectUrl);
        Assert.Equal(PaymentSessionKind.HostedPage, session.Kind);
        await Assert.ThrowsAsync<ArgumentException>(() => panel.Gateway.CreatePaymentAsync(
            new PaymentInstruction("INV-1001", 2500, "http://panel.example/billing/return"), None));
    }

    [Fact]
    public async Task ReturnWithANonceChargesTheOrderOnce()
    {
        var panel = new TestPanel();
        var reference = await panel.OrderAsync();

        var paid = await panel.PayAsync(reference);
        // A second return for the same order must give the same status and send no second charge.
        var again = await panel.PayAsync(reference);
        var read = await panel.Gateway.GetStatusAsync(reference, None);

        Assert.Equal((GatewayPaymentState.Paid, 2500L, "840"), (paid.State, paid.AmountMinor, paid.Currency));
        Assert.NotNull(paid.TransactionId);
        Assert.Equal(paid, again);
        Assert.Equal(paid, read);
        Assert.Equal(1, panel.Count("ChargePaymentMethod"));
    }

    [Fact]
    public async Task ReturnWithoutANonceLeavesTheOrderForTheCancel()
    {
        var panel = new TestPanel();
        var reference = await panel.OrderAsync();

        var unpaid = await panel.Gateway.CompleteAsync(reference, new Dictionary<string, string>(), None);
        var cancel = await panel.Gateway.CancelPaymentAsync(reference, None);
        var again = await panel.Gateway.CancelPaymentAsync(reference, None);

        // With no nonce nothing is charged. The first cancel closes the order, and the second
        // finds no open order.
        Assert.Equal(new GatewayPaymentStatus(GatewayPaymentState.NotCharged, null, "notCharged", null), unpaid);
        Assert.Equal(new PaymentCancelResult(PaymentCancelOutcome.Cancelled, null), cancel);
        Assert.Equal(PaymentCancelOutcome.NoOpen, again.Outcome);
    }

    [Fact]
    public async Task CancelOfAPaidOrderNamesItsTransaction()
    {
        var panel = new TestPanel();
        var reference = await panel.OrderAsync();
        var paid = await panel.PayAsync(reference);

        var cancel = await panel.Gateway.CancelPaymentAsync(reference, None);

        Assert.Equal(new PaymentCancelResult(PaymentCancelOutcome.AlreadyResolved, paid.TransactionId), cancel);
    }

    [Fact]
    public async Task CancelAfterAChargeWhoseAnswerWasLostNamesItsTransaction()
    {
        var panel = new TestPanel(lostAnswer: "ChargePaymentMethod");
        var reference = await panel.OrderAsync();
        var lost = await Assert.ThrowsAsync<BraintreeApiException>(() => panel.PayAsync(reference));

        var cancel = await panel.Gateway.CancelPaymentAsync(reference, None);

        Assert.Equal(BraintreeFailureKind.ConnectionFailed, lost.Kind);
        Assert.Equal(PaymentCancelOutcome.AlreadyResolved, cancel.Outcome);
        Assert.NotNull(cancel.TransactionId);
    }

    [Fact]
    public async Task DeclinedChargeFails()
    {
        var panel = new TestPanel();

        var declined = await panel.PayAsync(await panel.OrderAsync(250000));

        Assert.Equal((GatewayPaymentState.Failed, "PROCESSOR_DECLINED"), (declined.State, declined.RawStatus));
    }

    [Fact]
    public async Task UnknownNonceIsRefusedAndNotCharged()
    {
        var panel = new TestPanel();

        var refused = await panel.PayAsync(await panel.OrderAsync(), "tokencc_never_issued");

        Assert.Equal(new GatewayPaymentStatus(GatewayPaymentState.NotCharged, null, "nonceRefused", null), refused);
    }

    [Fact]
    public async Task ChargeInAnotherCurrencyThanTheOrderIsNotPaid()
    {
        var panel = new TestPanel(accountCurrency: "EUR");

        var charged = await panel.PayAsync(await panel.OrderAsync());

        Assert.Equal(GatewayPaymentState.NotCharged, charged.State);
    }

    [Fact]
    public async Task PartRefundOfASettledPaymentIsRecordedOnceUnderItsRefundId()
    {
        var panel = new TestPanel();
        var reference = await panel.OrderAsync();
        var paid = await panel.PayAsync(reference);
        panel.Braintree.Settle(paid.TransactionId!);

        var refund = await panel.Gateway.RefundAsync(new RefundInstruction(reference, paid.TransactionId, 1000, "refund-1", 0), None);
        // The retry carries the same refund id, no transaction id and the 1000 the host already
        // refunded, and it must return the first refund without sending another request.
        var retried = await panel.Gateway.RefundAsync(new RefundInstruction(reference, null, 1000, "refund-1", 1000), None);

        Assert.False(string.IsNullOrEmpty(refund));
        Assert.Equal(refund, retried);
        Assert.Equal(1, panel.Count("RefundTransaction"));
    }

    [Fact]
    public async Task RefundPastTheChargeIsRefusedCountingTheHostsRefundsToo()
    {
        var panel = new TestPanel();
        var reference = await panel.OrderAsync();
        var paid = await panel.PayAsync(reference);
        panel.Braintree.Settle(paid.TransactionId!);

        // 2000 requested plus the 1000 the host has already refunded is 3000, which exceeds the
        // 2500 charge, so the refund is refused before any request is sent.
        var refusal = await Assert.ThrowsAsync<BraintreeRefusalException>(() => panel.Gateway.RefundAsync(
            new RefundInstruction(reference, paid.TransactionId, 2000, "refund-2", 1000), None));

        Assert.Equal(BraintreeFailureKind.RefundExceedsPayment, refusal.Kind);
        Assert.Equal(0, panel.Count("RefundTransaction"));
    }

    [Fact]
    public async Task WholeRefundOfAnUnsettledPaymentReversesIt()
    {
        var panel = new TestPanel();
        var reference = await panel.OrderAsync();
        var paid = await panel.PayAsync(reference);

        // 2500 is the whole charge, and the charge is unsettled, so it is reversed; the result is
        // the charge's own transaction id, and the order then reads as VOIDED.
        var reversal = await panel.Gateway.RefundAsync(new RefundInstruction(reference, paid.TransactionId, 2500, "refund-1", 0), None);
        var read = await panel.Gateway.GetStatusAsync(reference, None);

        Assert.Equal(paid.TransactionId, reversal);
        Assert.Equal((GatewayPaymentState.Failed, "VOIDED"), (read.State, read.RawStatus));
    }

    [Fact]
    public async Task PartRefundOfAnUnsettledPaymentWaitsForSettlement()
    {
        var panel = new TestPanel();
        var reference = await panel.OrderAsync();
        var paid = await panel.PayAsync(reference);

        // A part refund of 1000 cannot be made as a reversal, and an unsettled transaction cannot
        // be refunded yet, so the refund is refused.
        var refusal = await Assert.ThrowsAsync<BraintreeRefusalException>(() => panel.Gateway.RefundAsync(
            new RefundInstruction(reference, paid.TransactionId, 1000, "refund-1", 0), None));

        Assert.Equal(BraintreeFailureKind.TransactionNotSettled, refusal.Kind);
    }
}
