// Stand-in for the hosting panel's plugin SDK, which no registry serves: only what the plugin calls.
using System.Globalization;

namespace Hostpanel.Sdk.Plugins.Payment;

/// <summary>
/// Amounts between minor units and decimal text, with the decimal point placed by the currency's
/// ISO 4217 minor unit, always in the invariant culture.
/// </summary>
public static class PluginMoney
{
    /// <summary>The currencies, by numeric code, whose minor unit is not two decimal places.</summary>
    private static readonly Dictionary<string, int> Exponents = new(StringComparer.Ordinal)
    {
        ["152"] = 0, ["352"] = 0, ["392"] = 0, ["410"] = 0, ["704"] = 0,
        ["048"] = 3, ["400"] = 3, ["414"] = 3, ["512"] = 3, ["788"] = 3,
    };

    /// <summary>1999 in a two-decimal currency is "19.99"; 500 yen is "500".</summary>
    public static string ToDecimalText(long minor, string numericCode)
    {
        var exponent = ExponentOf(numericCode);
        return (minor / Factor(exponent)).ToString("F" + exponent, CultureInfo.InvariantCulture);
    }

    /// <summary>"19.99" in a two-decimal currency is 1999.</summary>
    /// <exception cref="FormatException">The text is not an amount with at most the currency's decimals.</exception>
    /// <exception cref="OverflowException">The amount does not fit a long.</exception>
    public static long ToMinorUnits(string text, string numericCode)
    {
        var value = decimal.Parse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
            CultureInfo.InvariantCulture);
        var scaled = value * Factor(ExponentOf(numericCode));
        if (scaled != decimal.Truncate(scaled))
        {
            throw new FormatException("The amount has more decimals than its currency.");
        }

        return decimal.ToInt64(scaled);
    }

    private static int ExponentOf(string numericCode) => Exponents.GetValueOrDefault(numericCode, 2);

    private static decimal Factor(int exponent) => exponent switch { 0 => 1m, 2 => 100m, _ => 1000m };
}
