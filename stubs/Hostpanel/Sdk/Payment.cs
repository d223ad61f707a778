// Stand-in for the hosting panel's plugin SDK, which no registry serves: only what the plugin calls.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Payment;

/// <summary>A plugin the panel takes payments through.</summary>
public interface IPaymentPlugin
{
    /// <summary>The ISO 4217 numeric code of the currency the plugin charges in.</summary>
    string CurrencyCode { get; }

    Task<PaymentSession> CreatePaymentAsync(PaymentInstruction instruction, CancellationToken ct);

    Task<GatewayPaymentStatus> GetStatusAsync(string gatewayOrderId, CancellationToken ct);

    /// <returns>The id the provider gave the refund.</returns>
    Task<string?> RefundAsync(RefundInstruction instruction, CancellationToken ct);
}

/// <summary>A payment plugin that reads the buyer's return from its page.</summary>
public interface IPaymentReturnPlugin
{
    Task<GatewayPaymentStatus> CompleteAsync(string gatewayOrderId, IReadOnlyDictionary<string, string> returnParameters,
        CancellationToken ct);
}

/// <summary>A payment plugin that can cancel a payment not yet made.</summary>
public interface IPaymentCancelPlugin
{
    Task<PaymentCancelResult> CancelPaymentAsync(string gatewayOrderId, CancellationToken ct);
}

/// <summary>What the panel asks to be paid, in the minor units of the plugin's currency.</summary>
public sealed record PaymentInstruction(
    string OrderNumber,
    long AmountMinor,
    string ReturnUrl,
    string? PayerName = null,
    string? PayerEmail = null,
    string? PayerPhone = null,
    IReadOnlyList<PaymentInvoiceLine>? Lines = null);

/// <summary>One line of the invoice being paid.</summary>
public sealed record PaymentInvoiceLine(string? Description, decimal Quantity, long UnitAmountMinor);

/// <summary>A payment session: the plugin's id for it and where the buyer is sent.</summary>
public sealed record PaymentSession(string GatewayOrderId, string RedirectUrl, string? FormHtml, PaymentSessionKind Kind);

/// <summary>Where a payment stands; a paid one names its transaction, amount and numeric currency.</summary>
public sealed record GatewayPaymentStatus(
    GatewayPaymentState State,
    string? TransactionId,
    string? RawStatus,
    long? AmountMinor,
    string? Currency = null,
    string? Message = null);

/// <summary>A refund the panel asks for, under its own refund id.</summary>
public sealed record RefundInstruction(
    string GatewayOrderId,
    string? TransactionId,
    long AmountMinor,
    string RefundId,
    long AlreadyRefundedMinor);

/// <summary>What came of a cancel, with the transaction that resolved the payment if there is one.</summary>
public sealed record PaymentCancelResult(PaymentCancelOutcome Outcome, string? TransactionId);
