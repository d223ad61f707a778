using System.Globalization;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.Braintree.Domain;
using Renrelia.Hostpanel.Plugins.Braintree.Infrastructure.Dtos;

namespace Renrelia.Hostpanel.Plugins.Braintree.Infrastructure;

/// <summary>Builds the GraphQL requests the client sends.</summary>
internal static class BraintreeRequests
{
    /// <summary>The fields every transaction result selects.</summary>
    private const string TransactionFields =
        "id status orderId amount { value currencyIsoCode } refunds { id orderId amount { value currencyIsoCode } }";

    /// <summary>The kind every sale line is sent as.</summary>
    private const string SaleLineItemKind = "DEBIT";

    /// <summary>The <c>CreateClientToken</c> statement.</summary>
    private const string CreateClientTokenText = "mutation CreateClientToken($input: CreateClientTokenInput) { createClientToken(input: $input) { clientToken } }";

    /// <summary>The <c>ChargePaymentMethod</c> statement.</summary>
    private const string ChargePaymentMethodText = "mutation ChargePaymentMethod($input: ChargePaymentMethodInput!) { chargePaymentMethod(input: $input) { transaction { " + TransactionFields + " } } }";

    /// <summary>The <c>FindTransaction</c> statement.</summary>
    private const string FindTransactionText = "query FindTransaction($input: TransactionSearchInput!) { search { transactions(input: $input) { edges { node { " + TransactionFields + " } } } } }";

    /// <summary>The <c>GetTransaction</c> statement.</summary>
    private const string GetTransactionText = "query GetTransaction($id: ID!) { node(id: $id) { ... on Transaction { " + TransactionFields + " } } }";

    /// <summary>The <c>RefundTransaction</c> statement.</summary>
    private const string RefundTransactionText = "mutation RefundTransaction($input: RefundTransactionInput!) { refundTransaction(input: $input) { refund { id orderId amount { value currencyIsoCode } } } }";

    /// <summary>The <c>ReverseTransaction</c> statement.</summary>
    private const string ReverseTransactionText = "mutation ReverseTransaction($input: ReverseTransactionInput!) { reverseTransaction(input: $input) { reversal { ... on Transaction { id status } } } }";

    /// <summary>The <c>Ping</c> statement a connection test sends.</summary>
    private const string PingText = "query Ping { ping }";

    /// <summary>Builds a <c>CreateClientToken</c> request.</summary>
    /// <param name="merchantAccountId">The account the token is scoped to, or <c>null</c>.</param>
    /// <returns>The request to serialise.</returns>
    public static BraintreeGraphQlRequestWire CreateClientToken(string? merchantAccountId)
    {
        // With no account the input is an empty object, so the variables still carry
        // input.clientToken as {}.
        Dictionary<string, object> input = merchantAccountId is null ? [] : new() { ["merchantAccountId"] = merchantAccountId };

        return new BraintreeGraphQlRequestWire("CreateClientToken", CreateClientTokenText, new { input = new { clientToken = input } });
    }

    /// <summary>Builds a <c>ChargePaymentMethod</c> request.</summary>
    /// <param name="charge">What is charged, authorised by the nonce the customer's card produced.</param>
    /// <param name="merchantAccountId">The account the sale runs against, or <c>null</c>.</param>
    /// <param name="descriptorName">The statement descriptor, or <c>null</c>.</param>
    /// <returns>The request to serialise.</returns>
    public static BraintreeGraphQlRequestWire ChargePaymentMethod(
        BraintreeCharge charge,
        string? merchantAccountId,
        string? descriptorName)
    {
        // The currency's numeric code goes with the minor units so the decimal point can be
        // placed: 1999 at two decimals is "19.99".
        Dictionary<string, object> input = new()
        {
            // Braintree string-encodes decimals in its money maps.
            ["amount"] = PluginMoney.ToDecimalText(charge.AmountMinor, charge.Currency.Numeric),
            ["orderId"] = charge.Reference,
        };

        // Optional fields are added only when non-null, so they are left out of the mutation
        // rather than sent as null. An empty string is still sent.
        if (merchantAccountId is not null)
        {
            input["merchantAccountId"] = merchantAccountId;
        }

        if (descriptorName is not null)
        {
            // The descriptor goes as a nested object carrying only its name.
            input["descriptor"] = new { name = descriptorName };
        }

        if (charge.DeviceData is not null)
        {
            input["deviceData"] = charge.DeviceData;
        }

        if (charge.Customer is not null)
        {
            input["customerDetails"] = CustomerDetails(charge.Customer);
        }

        // Every line uses the charge's currency, kind DEBIT, and a total from TotalMinor. Nothing
        // here checks that the line totals add up to the charge amount. An empty list still sends
        // lineItems as [].
        if (charge.Lines is not null)
        {
            input["lineItems"] = charge.Lines.Select(line => LineItem(line, charge.Currency)).ToList();
        }

        // The nonce goes as paymentMethodId. The sale fields nest under input.transaction, while a
        // refund's nest under input.refund.
        return new BraintreeGraphQlRequestWire("ChargePaymentMethod", ChargePaymentMethodText, new { input = new { paymentMethodId = charge.Nonce, transaction = input } });
    }

    /// <summary>Builds a <c>FindTransaction</c> request keyed on our own order number.</summary>
    /// <param name="reference">The order number the transaction was charged under.</param>
    /// <returns>The request to serialise.</returns>
    public static BraintreeGraphQlRequestWire FindTransaction(string reference) =>
        new("FindTransaction", FindTransactionText, new { input = new { orderId = new { @is = reference } } });

    /// <summary>Builds a <c>GetTransaction</c> request by Braintree's own identifier.</summary>
    /// <param name="transactionId">Braintree's transaction identifier.</param>
    /// <returns>The request to serialise.</returns>
    public static BraintreeGraphQlRequestWire GetTransaction(string transactionId) =>
        new("GetTransaction", GetTransactionText, new { id = transactionId });

    /// <summary>Builds a <c>RefundTransaction</c> request.</summary>
    /// <param name="transactionId">The captured transaction to refund.</param>
    /// <param name="amountMinor">What is returned, in minor units. Partial refunds are allowed.</param>
    /// <param name="currency">The currency the amount is denominated in.</param>
    /// <param name="refundId">The reference the refund is recorded under, sent as its order number.</param>
    /// <returns>The request to serialise.</returns>
    public static BraintreeGraphQlRequestWire RefundTransaction(
        string transactionId,
        long amountMinor,
        BraintreeCurrency currency,
        string refundId) =>
        new(
            "RefundTransaction",
            RefundTransactionText,
            new { input = new { transactionId, refund = new { amount = PluginMoney.ToDecimalText(amountMinor, currency.Numeric), orderId = refundId } } });

    /// <summary>Builds a <c>ReverseTransaction</c> request.</summary>
    /// <param name="transactionId">The transaction to void.</param>
    /// <returns>The request to serialise.</returns>
    public static BraintreeGraphQlRequestWire ReverseTransaction(string transactionId) =>
        new("ReverseTransaction", ReverseTransactionText, new { input = new { transactionId } });

    /// <summary>Builds the request a connection test sends — no side effects.</summary>
    /// <returns>The request to serialise.</returns>
    public static BraintreeGraphQlRequestWire Ping() => new("Ping", PingText, new { });

    /// <summary>Maps the customer a charge is attributed to.</summary>
    /// <param name="customer">The customer to attribute.</param>
    /// <returns>The wire <c>customerDetails</c> object, omitting what is absent.</returns>
    private static Dictionary<string, object> CustomerDetails(BraintreeCustomerDetails customer)
    {
        // A customer whose fields are all null yields an empty customerDetails object, not an
        // omitted one.
        Dictionary<string, object> details = [];

        if (customer.FirstName is not null)
        {
            details["firstName"] = customer.FirstName;
        }

        if (customer.LastName is not null)
        {
            details["lastName"] = customer.LastName;
        }

        if (customer.Email is not null)
        {
            details["email"] = customer.Email;
        }

        if (customer.PhoneNumber is not null)
        {
            details["phoneNumber"] = customer.PhoneNumber;
        }

        return details;
    }

    /// <summary>Maps one sale line.</summary>
    /// <param name="line">The line to map.</param>
    /// <param name="currency">The currency the amounts are denominated in.</param>
    /// <returns>The wire object the mutation expects.</returns>
    private static Dictionary<string, object> LineItem(BraintreeLineItem line, BraintreeCurrency currency) =>
        new()
        {
            ["name"] = line.Name,
            ["kind"] = SaleLineItemKind,
            ["quantity"] = line.Quantity.ToString(CultureInfo.InvariantCulture),
            ["unitAmount"] = PluginMoney.ToDecimalText(line.UnitAmountMinor, currency.Numeric),
            ["totalAmount"] = PluginMoney.ToDecimalText(line.TotalMinor(), currency.Numeric),
        };
}
