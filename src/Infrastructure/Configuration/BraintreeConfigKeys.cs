namespace Renrelia.Hostpanel.Plugins.Braintree.Infrastructure.Configuration;

/// <summary>
/// The setting names the plugin stores its configuration under.
/// </summary>
internal static class BraintreeConfigKeys
{
    /// <summary>The key holding whether the gateway is used for sandbox or live, as a text value.</summary>
    public const string Mode = "mode";

    /// <summary>The key holding the currency invoice amounts are charged in, by its ISO code.</summary>
    public const string Currency = "currency";

    /// <summary>The key holding the public half of the API credential.</summary>
    public const string PublicKey = "public_key";

    /// <summary>The key holding the private half of the API credential.</summary>
    public const string PrivateKey = "private_key";

    /// <summary>The key holding the merchant account an invoice is charged to, if more than one.</summary>
    public const string MerchantAccountId = "merchant_account_id";

    /// <summary>The key holding whether payments are authenticated under 3-D Secure.</summary>
    public const string ThreeDSecure = "three_d_secure";

    /// <summary>The key holding whether customers may pay through PayPal.</summary>
    public const string PayPal = "paypal";

    /// <summary>The key holding whether customers may pay through Google Pay.</summary>
    public const string GooglePay = "google_pay";

    /// <summary>The key holding the Google Pay merchant ID the wallet sheet is opened against.</summary>
    public const string GooglePayMerchantId = "google_pay_merchant_id";

    /// <summary>The key holding whether the customer's device data is collected for fraud screening.</summary>
    public const string DeviceData = "device_data";

    /// <summary>The key holding the statement text of a payment, if one is set.</summary>
    public const string DescriptorName = "descriptor_name";
}
