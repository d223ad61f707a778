using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Renrelia.Hostpanel.Plugins.Braintree.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Braintree.Domain;
using Renrelia.Hostpanel.Plugins.Braintree.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Braintree.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.Braintree.Infrastructure;
using Renrelia.Hostpanel.Plugins.Braintree.Infrastructure.Configuration;
using Hostpanel.Sdk.Base;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Lifecycle;
using Hostpanel.Sdk.Plugins.Payment;
using Hostpanel.Sdk.Plugins.Store;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Braintree.Application;

/// <summary>
/// The bridge between the host and Braintree.
/// </summary>
public sealed class BraintreePaymentGateway : PaymentGatewayBase, IPaymentReturnPlugin, IPaymentPlugin, IPaymentCancelPlugin, IPluginEndpoints, IPluginStatus
{
    /// <summary>The plugin id.</summary>
    public const string PluginId = "braintree";

    // USD is charged in when no currency is set.
    private const string DefaultCurrency = "USD";

    private readonly ILogger<BraintreePaymentGateway> _logger;
    private readonly HttpClient _http;
    private readonly TimeProvider _clock;
    private readonly BraintreePendingOrderStore _orders;

    /// <summary>The host builds the plugin through this constructor.</summary>
    public BraintreePaymentGateway(IConfiguration configuration, ILogger<BraintreePaymentGateway> logger,
        IHttpClientFactory httpClientFactory, IPluginStore store)
        : this(configuration, logger, httpClientFactory.CreateClient("braintree"), RequireAdvanced(store), TimeProvider.System)
    {
    }

    internal BraintreePaymentGateway(IConfiguration configuration, ILogger<BraintreePaymentGateway> logger,
        HttpClient httpClient, IPluginStoreAdvanced store, TimeProvider clock)
        : base(PluginId, configuration, logger)
    {
        _logger = logger;
        _http = httpClient;
        _clock = clock;
        _orders = new BraintreePendingOrderStore(store);
    }

    /// <inheritdoc />
    public string CurrencyCode
        => ConfiguredCurrency().Numeric;

    /// <inheritdoc />
    public async Task<PaymentSession> CreatePaymentAsync(PaymentInstruction instruction, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        // The return address is a redirect target, so it is checked before it is handed to anything
        // that derives an address from it.
        if (!Uri.TryCreate(instruction.ReturnUrl, UriKind.Absolute, out var returnUri) || returnUri.Scheme != Uri.UriSchemeHttps)
        {
            throw new ArgumentException("The return URL must be an absolute https address.", nameof(instruction));
        }
        // Zero is refused along with negative amounts.
        RequirePositiveAmount(instruction.AmountMinor, nameof(instruction));
        var currency = ConfiguredCurrency();
        // The keys have to be set, and malformed settings are refused up here too,
        // so the refusal happens while asking instead of while returning from the wallet.
        ReadOptions();

        // The order number is joined to a suffix drawn on each call, so the reference is built
        // anew for every session.
        var reference = BraintreeOrderReferences.Create(instruction.OrderNumber, BraintreeOrderReferences.NewSuffix());
        var pending = new BraintreePendingOrder(
            instruction.AmountMinor,
            currency.Alpha,
            instruction.ReturnUrl,
            BraintreeCustomers.From(instruction.PayerName, instruction.PayerEmail, instruction.PayerPhone),
            BraintreeLineItems.From(instruction.Lines, instruction.AmountMinor));
        // The order is saved before the session is returned, so the return and the checkout page
        // can find it by reference.
        await _orders.SaveAsync(reference, pending, ct);

        return new PaymentSession(reference, BraintreeRoutes.CheckoutUrl(returnUri, reference), null, PaymentSessionKind.HostedPage);
    }

    /// <inheritdoc />
    public async Task<GatewayPaymentStatus> CompleteAsync(string gatewayOrderId,
        IReadOnlyDictionary<string, string> returnParameters, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(returnParameters);
        RequireReference(gatewayOrderId);

        // Building the client reads the keys, so a missing key throws here before any lookup.
        var api = CreateClient();

        // A transaction that is already Braintree's, for this order, settles the question by itself,
        // which is why the answer is asked from Braintree first.
        var existing = await api.FindTransactionAsync(gatewayOrderId, ct);
        if (existing is not null)
        {
            return BraintreeTransactionStatusMapper.Map(existing, gatewayOrderId, _logger);
        }

        // Before anything else: a return with no card token on it says the order stayed open.
        // This is what a return after cancelling looks like, and it costs nothing to answer.
        if (!returnParameters.TryGetValue(BraintreeNonces.ParameterName, out var nonce)
            || !BraintreeNonces.IsWellFormed(nonce))
        {
            // The pending order is left in place, so the buyer can still come back with a token.
            return NotCharged();
        }

        // The pending order is deleted once the charge is answered, so a missing one with a nonce on the
        // return is a return that was already answered. Nothing new is being asked, so nothing new is done.
        var order = await _orders.FindAsync(gatewayOrderId, ct);
        // A claim held by another return or by a cancel is answered as not charged, and this call
        // charges nothing.
        if (order is null || !await _orders.TryClaimAsync(gatewayOrderId, ct))
        {
            return NotCharged();
        }
        // The device token is optional: without it Braintree discounts its fraud assessment,
        // and the charge still works.
        var deviceData = returnParameters.TryGetValue(BraintreeDeviceData.ParameterName, out var device)
            && BraintreeDeviceData.IsWellFormed(device) ? device : null;
        // The currency comes back from the reservation, not from the settings: a kept order is
        // charged in the currency it was kept in, whatever the settings say now.
        var currency = BraintreeCurrencies.FromAlpha(order.Currency)
            ?? throw new BraintreeRefusalException(BraintreeFailureKind.UnsupportedCurrency, "Braintree: the payment was made in a currency not offered.");
        try
        {
            // A return may arrive again while an earlier one was being answered, so the transaction
            // is looked for again once the claim is held.
            var reanswered = await api.FindTransactionAsync(gatewayOrderId, ct);
            if (reanswered is not null)
            {
                return BraintreeTransactionStatusMapper.Map(reanswered, gatewayOrderId, _logger);
            }

            var status = await ChargeAsync(api, nonce, deviceData, gatewayOrderId, order, currency, ct);
            // The pending order is removed only after the charge has been answered. If the charge
            // throws, the order is kept, so a later return can try again.
            await _orders.RemoveAsync(gatewayOrderId, ct);
            return status;
        }
        finally
        {
            // The claim is released with no cancellation token, so a cancelled request still frees
            // it and does not lock the order.
            await _orders.ReleaseClaimAsync(gatewayOrderId, CancellationToken.None);
        }
    }

    /// <inheritdoc />
    public async Task<GatewayPaymentStatus> GetStatusAsync(string gatewayOrderId, CancellationToken ct)
    {
        RequireReference(gatewayOrderId);
        var transaction = await CreateClient().FindTransactionAsync(gatewayOrderId, ct);
        return transaction is null ? NotCharged() : BraintreeTransactionStatusMapper.Map(transaction, gatewayOrderId, _logger);
    }

    /// <inheritdoc />
    public async Task<string?> RefundAsync(RefundInstruction instruction, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        ArgumentOutOfRangeException.ThrowIfNegative(instruction.AlreadyRefundedMinor, "instruction.AlreadyRefundedMinor");
        // The refund id is kept at Braintree as the refund's order id, so it has to be valid there
        // before any call is made.
        if (!BraintreeOrderReferences.IsValidRefundId(instruction.RefundId))
        {
            throw new ArgumentException("The refund id cannot be kept at Braintree.", nameof(instruction));
        }
        return await RefundCoreAsync(instruction.GatewayOrderId, instruction.TransactionId, instruction.AmountMinor,
            instruction.RefundId, instruction.AlreadyRefundedMinor, ct);
    }

    /// <inheritdoc />
    public async Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(call);

        // The route is compared exactly. Every other route goes to the checkout endpoint.
        if (call.Route == BraintreeRoutes.WebhookRoute)
        {
            // The outcome webhook has its own endpoint, checked with the account's keys.
            var options = ReadOptions();
            var webhook = new BraintreeWebhookEndpoint(
                new BraintreeWebhookSignature(options.PublicKey, options.PrivateKey),
                _logger);
            return await webhook.HandleAsync(call, ct);
        }

        // The wallet buttons offered on the checkout page follow the settings.
        var checkout = new BraintreeCheckoutEndpoint(CreateClient(), _orders, new BraintreeCheckoutPage(), ReadFeatures());
        return await checkout.HandleAsync(call, ct);
    }

    /// <inheritdoc />
    public async Task<PaymentCancelResult> CancelPaymentAsync(string gatewayOrderId, CancellationToken ct)
    {
        RequireReference(gatewayOrderId);
        // The cancel stays out while a return is read, for the same reason the host holds
        // its order lock over both.
        if (!await _orders.TryClaimAsync(gatewayOrderId, ct))
        {
            // The claim is held by a return being read, so the cancel reports the order as
            // resolved without a transaction id.
            return new PaymentCancelResult(PaymentCancelOutcome.AlreadyResolved, null);
        }
        try
        {
            // A transaction means the payment is already resolved, even when a charge whose answer
            // was lost left its pending order behind.
            var transaction = await CreateClient().FindTransactionAsync(gatewayOrderId, ct);
            // A reference with a pending order and no transaction is the buyer walking away from the form.
            if (transaction is null && await _orders.FindAsync(gatewayOrderId, ct) is not null)
            {
                await _orders.RemoveAsync(gatewayOrderId, ct);
                return new PaymentCancelResult(PaymentCancelOutcome.Cancelled, null);
            }
            // Nothing is pending and nothing was charged, so there is no open order to cancel.
            return transaction is null
                ? new PaymentCancelResult(PaymentCancelOutcome.NoOpen, null)
                : new PaymentCancelResult(PaymentCancelOutcome.AlreadyResolved, transaction.Id);
        }
        finally
        {
            await _orders.ReleaseClaimAsync(gatewayOrderId, CancellationToken.None);
        }
    }

    /// <inheritdoc />
    public async Task<PluginStatusReport> GetStatusAsync(CancellationToken ct)
    {
        BraintreeClientOptions options;
        try
        {
            options = ReadOptions();
        }
        catch (BraintreeRefusalException refusal)
        {
            // A missing or malformed setting is reported as it is:
            // it is the setting the merchant has to fill in, and saying so is the point.
            return new PluginStatusReport(PluginHealth.Unhealthy, refusal.Message);
        }

        try
        {
            // The options already read are reused here. Building the client through CreateClient
            // would read them again, outside the catch above.
            await new BraintreeApiClient(_http, options, _logger, _clock).PingAsync(ct);
        }
        catch (BraintreeApiException refused) when (refused.Kind is BraintreeFailureKind.Unauthenticated or BraintreeFailureKind.Forbidden)
        {
            return new PluginStatusReport(PluginHealth.Unhealthy,
                $"Braintree rejected the keys for the {options.Mode} environment.");
        }
        catch (BraintreeApiException reachError)
        {
            return new PluginStatusReport(PluginHealth.Unhealthy, "Braintree could not be asked: " + reachError.Message);
        }

        return new PluginStatusReport(PluginHealth.Healthy,
            $"Braintree accepted the keys for the {options.Mode} environment.");
    }

    /// <summary>
    /// The raw status "notCharged" tells this answer apart from "nonceRefused".
    /// </summary>
    private static GatewayPaymentStatus NotCharged()
        => new(GatewayPaymentState.NotCharged, null, BraintreeWire.NotChargedWord, null);

    private static void RequirePositiveAmount(long amountMinor, string paramName)
    {
        if (amountMinor <= 0)
        {
            throw new ArgumentOutOfRangeException(paramName, amountMinor,
                "An amount must be positive.");
        }
    }

    private static void RequireReference(string gatewayOrderId)
    {
        if (!BraintreeOrderReferences.IsValid(gatewayOrderId))
        {
            throw new ArgumentException("The gateway order id is not a Braintree payment reference.", nameof(gatewayOrderId));
        }
    }

    private async Task<GatewayPaymentStatus> ChargeAsync(IBraintreeApi api, string nonce, string? deviceData,
        string reference, BraintreePendingOrder order, BraintreeCurrency currency, CancellationToken ct)
    {
        try
        {
            var transaction = await api.ChargeAsync(new BraintreeCharge(
                nonce, reference, order.AmountMinor, currency, deviceData, order.Customer, order.Lines), ct);
            return RequireOrderMatch(
                BraintreeTransactionStatusMapper.Map(transaction, reference, _logger), order, currency);
        }
        catch (BraintreeApiException refusal) when (refusal.Kind == BraintreeFailureKind.Rejected
            && BraintreeErrorCodes.IsNonceRefusal(refusal.ErrorCode))
        {
            // Braintree refused the instrument itself: expired, not a card token at all, or one already
            // spent. Unless a transaction exists for the order, it is answered as not charged.
            _logger.LogInformation("Braintree refused the payment method nonce: error code {ErrorCode}", refusal.ErrorCode);
            // A refused token may be one already spent on an earlier charge of this order, so the
            // transaction is looked for before answering not charged.
            var existing = await api.FindTransactionAsync(reference, ct);
            return existing is null
                ? new GatewayPaymentStatus(GatewayPaymentState.NotCharged, null, BraintreeWire.NonceRefusedWord, null)
                : BraintreeTransactionStatusMapper.Map(existing, reference, _logger);
        }
    }

    /// <summary>
    /// Braintree charges exactly the amount and currency it is asked for, but the transaction it answers
    /// with is not trusted to be them, so it is checked against the order anyway: a paid order must not have
    /// been charged a different amount or in a different currency than the one kept.
    /// </summary>
    private GatewayPaymentStatus RequireOrderMatch(GatewayPaymentStatus status, BraintreePendingOrder order,
        BraintreeCurrency currency)
    {
        // Only a paid status is compared with the order. Other states pass through as Braintree
        // gave them.
        if (status.State is not GatewayPaymentState.Paid
            || (status.AmountMinor == order.AmountMinor
                && status.Currency == currency.Numeric))
        {
            return status;
        }
        _logger.LogWarning("Braintree charged an amount or currency other than the one kept, so it is not paid");
        // The raw status is kept, so the logs and the host still see what Braintree reported.
        return new GatewayPaymentStatus(GatewayPaymentState.NotCharged, null, status.RawStatus, null);
    }

    // The store has to be able to claim a key, or a payment could be charged more than once.
    private static IPluginStoreAdvanced RequireAdvanced(IPluginStore store)
        => store as IPluginStoreAdvanced ?? throw new BraintreeRefusalException(BraintreeFailureKind.StoreNotSupported, "Braintree: the plugin store cannot claim a key, which the plugin needs to charge a payment once.");

    private async Task<string?> RefundCoreAsync(string gatewayOrderId, string? transactionId, long amountMinor, string refundId,
        long alreadyRefundedMinor, CancellationToken ct)
    {
        RequireReference(gatewayOrderId);
        RequirePositiveAmount(amountMinor, nameof(amountMinor));

        var api = CreateClient();
        // With no transaction id given, the transaction is looked up by the order reference.
        var transaction = await (string.IsNullOrEmpty(transactionId)
            ? api.FindTransactionAsync(gatewayOrderId, ct)
            : api.GetTransactionAsync(transactionId, ct))
            ?? throw new BraintreeRefusalException(
                BraintreeFailureKind.TransactionNotFound, "Braintree: the payment has no transaction to refund.");
        var currency = BraintreeCurrencies.FromAlpha(transaction.CurrencyCode);
        // A transaction id from the caller is fetched directly, so it is checked to belong to this
        // order before anything is taken back.
        if (!transaction.IsFor(gatewayOrderId))
        {
            throw new BraintreeRefusalException(
                BraintreeFailureKind.AnswerForAnotherOrder, "Braintree: the transaction is not the one of the payment.");
        }
        // A missing id or amount, or a currency the plugin does not offer, refuses the refund
        // rather than guessing.
        if (string.IsNullOrEmpty(transaction.Id) || transaction.AmountMinor is not { } charged || currency is null)
        {
            throw new BraintreeRefusalException(
                BraintreeFailureKind.AmountUnreadable, "Braintree: the amount of the transaction cannot be read exactly.");
        }

        // A refund that Braintree already holds under this refund id is answered with that refund.
        // A whole refund of a transaction that can still be reversed is taken back by reversing it;
        // otherwise it is refunded against the settled transaction. The refunded balance is the larger
        // of Braintree's and the host's.
        var existingRefund = transaction.Refunds.FirstOrDefault(
            r => string.Equals(r.OrderId, refundId, StringComparison.Ordinal));
        // A repeated refund under the same refund id returns the refund Braintree already holds,
        // so a retry never refunds twice.
        if (existingRefund is not null)
        {
            return existingRefund.Id
                ?? throw new BraintreeApiException(BraintreeOperation.RefundTransaction, BraintreeFailureKind.UnreadableAnswer);
        }
        long refundedBefore = 0;
        foreach (var refund in transaction.Refunds)
        {
            // One unreadable earlier refund stops the whole refund, because the balance could not
            // be summed exactly without it.
            if (refund.AmountMinor is not { } refundedAmount)
            {
                throw new BraintreeRefusalException(BraintreeFailureKind.AmountUnreadable,
                    "Braintree: the amount of an earlier refund cannot be read exactly.");
            }
            refundedBefore += refundedAmount;
        }
        // The refunded balance is the larger of the two counts, so a refund the host recorded but
        // Braintree does not show yet still counts against the charge. For example, Braintree
        // lists 300 and the host says 500, so 500 is used; a further 600 on a 1000 charge then
        // comes to 1100 and is refused.
        var refundedAfter = Math.Max(refundedBefore, alreadyRefundedMinor);
        // Only a first refund of exactly the charged amount counts as whole. With 2500 charged, a
        // refund of 2500 and nothing refunded before is whole; a refund of 2400, or any refund
        // after an earlier one, is not.
        var wholePayment = refundedAfter == 0 && amountMinor == charged;
        if (wholePayment && transaction.Status == BraintreeTransactionStatus.Voided)
        {
            // The transaction id is returned in place of a refund id, because a voided payment has
            // no refund to name.
            return transaction.Id; // the payment was gone already: taking it back again means nothing
        }
        if (wholePayment && BraintreeTransactionStatuses.IsReversible(transaction.Status))
        {
            return await api.ReverseAsync(transaction.Id, ct);
        }
        // The sum passed here is the balance after this refund. Reaching exactly the charged
        // amount is allowed, but one unit over is refused.
        RequireRefundable(transaction, refundedAfter + amountMinor, charged);
        var recorded = await api.RefundAsync(transaction.Id, amountMinor, currency, refundId, ct);
        // The refund id is sent as the refund's order id, and the answer has to carry it back.
        // That is also how the lookup above finds the refund on a retry.
        if (string.IsNullOrEmpty(recorded.Id) || !string.Equals(recorded.OrderId, refundId, StringComparison.Ordinal))
        {
            // The call answered without naming the refund it was asked for, so it is not recorded as one.
            _logger.LogWarning("Braintree did not confirm the refund it was asked for");
            throw new BraintreeApiException(BraintreeOperation.RefundTransaction, BraintreeFailureKind.RefundNotAccepted);
        }
        return recorded.Id;
    }

    private static void RequireRefundable(BraintreeTransaction transaction, long refundedAfter, long charged)
    {
        if (!BraintreeTransactionStatuses.IsRefundable(transaction.Status))
        {
            throw new BraintreeRefusalException(BraintreeFailureKind.TransactionNotSettled,
                "Braintree: the transaction has not settled yet, so it cannot be refunded. Try again after settlement.");
        }
        if (refundedAfter > charged)
        {
            throw new BraintreeRefusalException(BraintreeFailureKind.RefundExceedsPayment,
                "Braintree: the refund would exceed what the transaction was charged for.");
        }
    }

    private BraintreeApiClient CreateClient()
        => new(_http, ReadOptions(), _logger, _clock);

    private BraintreeClientOptions ReadOptions()
        => new(
            BraintreeModes.Read(GetConfig(BraintreeConfigKeys.Mode)),
            RequiredSetting(BraintreeConfigKeys.PublicKey),
            RequiredSetting(BraintreeConfigKeys.PrivateKey),
            OptionalSetting(BraintreeConfigKeys.MerchantAccountId),
            OptionalSetting(BraintreeConfigKeys.DescriptorName));

    private BraintreeCheckoutFeatures ReadFeatures()
        => new(
            IsOn(BraintreeConfigKeys.ThreeDSecure),
            IsOn(BraintreeConfigKeys.PayPal),
            IsOn(BraintreeConfigKeys.GooglePay),
            OptionalSetting(BraintreeConfigKeys.GooglePayMerchantId),
            IsOn(BraintreeConfigKeys.DeviceData));

    /// <summary>
    /// Only text that parses as a boolean true turns a feature on. A missing or unparsable value
    /// leaves it off.
    /// </summary>
    private bool IsOn(string key)
        => bool.TryParse(GetConfig(key), out var on) && on;

    private string? OptionalSetting(string key)
    {
        var value = GetConfig(key);
        // A value of only whitespace counts as not set.
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }

    private string RequiredSetting(string key)
    {
        var value = GetConfig(key);
        if (!string.IsNullOrWhiteSpace(value))
        {
            return value;
        }
        throw new BraintreeRefusalException(BraintreeFailureKind.SettingMissing, $"Braintree: the '{key}' setting is empty.");
    }

    private BraintreeCurrency ConfiguredCurrency()
    {
        var alpha = GetConfig(BraintreeConfigKeys.Currency);
        // A blank setting falls back to USD, while an unknown code is refused.
        return BraintreeCurrencies.FromAlpha(string.IsNullOrWhiteSpace(alpha) ? DefaultCurrency : alpha)
            ?? throw new BraintreeRefusalException(
                BraintreeFailureKind.UnsupportedCurrency, "Braintree: the 'currency' setting names a currency the plugin does not offer.");
    }
}
