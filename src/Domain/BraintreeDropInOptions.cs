/*
 * Turns the enabled checkout features, the charge and the panel's language into the JSON options
 * string for Drop-in. One decimal amount text, derived once from the minor units, is shared by the
 * 3-D Secure, PayPal and Google Pay entries, and each entry appears only when its feature is on.
 */
using System.Collections.Generic;
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>
/// The options object handed to Braintree's <c>dropin.create</c>. Built by serialization with the
/// standard encoder, so no value can break the object's syntax.
/// </summary>
internal static class BraintreeDropInOptions
{
	private const string PayPalFlow = "checkout";
	private const int GooglePayVersion = 2;
	private const string FinalPriceStatus = "FINAL";

	public static string Build(BraintreeCheckoutFeatures features, long amountMinor, BraintreeCurrency currency,
		string language)
	{
		var amount = PluginMoney.ToDecimalText(amountMinor, currency.Numeric);
		// Keys are added only when they apply, so a feature that is off is absent from the JSON
		// rather than written as false or null.
		var options = new Dictionary<string, object?>();

		var locale = LocaleOf(language);
		if (locale is not null)
		{
			options["locale"] = locale;
		}

		if (features.ThreeDSecure)
		{
			options["threeDSecure"] = new { amount };
		}

		if (features.PayPal)
		{
			options["paypal"] = new { flow = PayPalFlow, amount, currency = currency.Alpha };
		}

		if (features.GooglePay)
		{
			options["googlePay"] = GooglePay(features.GooglePayMerchantId, amount, currency);
		}

		if (features.CollectDeviceData)
		{
			options["dataCollector"] = new { kount = true };
		}

		return JsonSerializer.Serialize(options);
	}

	private static Dictionary<string, object?> GooglePay(string? merchantId, string amount, BraintreeCurrency currency)
	{
		var googlePay = new Dictionary<string, object?>
		{
			["googlePayVersion"] = GooglePayVersion,
			["transactionInfo"] = new { totalPriceStatus = FinalPriceStatus, totalPrice = amount, currencyCode = currency.Alpha }
		};

		// Without a merchant id the key is left out entirely instead of being serialized as null.
		if (merchantId is not null)
		{
			googlePay["merchantId"] = merchantId;
		}

		return googlePay;
	}

	private static readonly Dictionary<string, string> Locales = new()
	{
		["en"] = "en_US",
		["ru"] = "ru_RU"
	};

	private static string? LocaleOf(string language)
	{
		// Only the first two characters count, case-insensitively: "RU-ru" gives "ru" and so
		// "ru_RU"; a language shorter than two characters, or any other prefix, yields null and no
		// locale key.
		var primary = language.Length >= 2 ? language[..2].ToLowerInvariant() : string.Empty;
		return Locales.TryGetValue(primary, out var locale) ? locale : null;
	}
}
