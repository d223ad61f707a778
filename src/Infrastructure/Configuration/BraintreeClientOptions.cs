using Renrelia.Hostpanel.Plugins.Braintree.Domain;
using Renrelia.Hostpanel.Plugins.Braintree.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Braintree.Domain.Exceptions;

namespace Renrelia.Hostpanel.Plugins.Braintree.Infrastructure.Configuration;

/// <summary>
/// A validated snapshot of the gateway's settings — built once per call, by the driver.
///
/// Braintree needs three things to answer a request at all: which environment to reach,
/// which merchant account the call belongs to, and the key pair that authenticates it.
///
/// Validation happens at construction: a malformed key is the operator's mistake and refuses
/// the operation at once, as <see cref="BraintreeFailureKind.SettingInvalid"/>, with no request
/// ever leaving for the gateway.
///
/// <b>The key pair is a secret.</b> The private key above all: it is the password to a payment
/// provider account. <see cref="ToString"/> redacts both, so a stray interpolation, a logged
/// options object, or an exception message prints <c>***</c> and nothing else.
/// </summary>
internal sealed class BraintreeClientOptions
{
    public BraintreeClientOptions(
        BraintreeMode mode,
        string publicKey,
        string privateKey,
        string? merchantAccountId,
        string? descriptorName = null)
    {
        // Both keys are checked before any property is set, so a refusal never leaves a partly
        // built options object behind.
        Require(publicKey, BraintreeConfigKeys.PublicKey);
        Require(privateKey, BraintreeConfigKeys.PrivateKey);

        // The merchant account and the descriptor are optional, but when present they are the
        // same kind of operator-supplied input: a misconfiguration stops the run at once, never
        // degrading into a gateway rejection. The well-formedness check does not run over an
        // absent setting.
        if (merchantAccountId is not null)
        {
            // The account id goes through the same rule as the keys: non-empty, at most 128
            // printable ASCII characters, with no space and no colon.
            Require(merchantAccountId, BraintreeConfigKeys.MerchantAccountId);
        }

        if (descriptorName is not null && !BraintreeDescriptors.IsWellFormedName(descriptorName))
        {
            throw new BraintreeRefusalException(
                BraintreeFailureKind.SettingInvalid,
                "Braintree: the 'descriptor_name' setting is not a descriptor name.");
        }

        Mode = mode;
        PublicKey = publicKey;
        PrivateKey = privateKey;
        MerchantAccountId = merchantAccountId;
        DescriptorName = descriptorName;
    }

    public BraintreeMode Mode { get; }

    public string PublicKey { get; }

    public string PrivateKey { get; }

    /// <summary>
    /// The merchant account every transaction is charged to. Usually absent, which lets the
    /// gateway resolve its default account from the credentials themselves; set only when the
    /// merchant processes through more than one account.
    /// </summary>
    public string? MerchantAccountId { get; }

    /// <summary>
    /// The storefront descriptor stamped on every transaction — what the buyer reads on their
    /// statement. Absent, the gateway falls back to the account's own default descriptor.
    /// </summary>
    public string? DescriptorName { get; }

    /// <summary>
    /// Only Mode is printed, and both keys are masked, so interpolating or logging this object
    /// never shows key material.
    /// </summary>
    public override string ToString() =>
        $"BraintreeClientOptions {{ Mode = {Mode}, PublicKey = ***, " +
        $"PrivateKey = *** }}";

    /// <summary>
    /// The refusal message names the setting and never echoes its value, so a rejected key does not
    /// end up in an exception message or a log.
    /// </summary>
    private static void Require(string value, string setting)
    {
        if (!BraintreeApiKeys.IsWellFormed(value))
        {
            throw new BraintreeRefusalException(
                BraintreeFailureKind.SettingInvalid,
                $"Braintree: the '{setting}' setting holds characters a key or an id never has.");
        }
    }
}
