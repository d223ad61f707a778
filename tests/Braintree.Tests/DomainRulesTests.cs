using System.Text;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.Braintree.Domain;
using Renrelia.Hostpanel.Plugins.Braintree.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Braintree.Tests;

/// <summary>The domain rules the payment jobs rest on.</summary>
public sealed class DomainRulesTests
{
    private const string Suffix22 = "abcdefghijklmnopqrstuv";

    /// <summary>
    /// One suffix is made for the whole class; the tests rely on NewSuffix producing a suffix that
    /// Create and IsValid accept.
    /// </summary>
    private static readonly string Suffix = BraintreeOrderReferences.NewSuffix();

    [Fact]
    public void OrderReferenceKeepsASafeCappedOrderNumberAndAWellFormedSuffix()
    {
        var reference = BraintreeOrderReferences.Create("INV 42/é", Suffix);

        // The space, the '/' and the 'é' each become '-', so "INV 42/é" gives "INV-42--" followed
        // by '.' and the suffix.
        Assert.Equal("INV-42--." + Suffix, reference);
        Assert.True(BraintreeOrderReferences.IsValid(reference));
        // An 80-character number is cut to 64 characters, which gives 64 + 1 + 22 = 87.
        Assert.Equal(64 + 1 + 22, BraintreeOrderReferences.Create(new string('A', 80), Suffix).Length);
        Assert.Throws<ArgumentException>(() => BraintreeOrderReferences.Create("INV-42", "short"));
        Assert.Throws<ArgumentException>(() => BraintreeOrderReferences.Create(" ", Suffix));
        Assert.False(BraintreeOrderReferences.IsValid(new string('A', 65) + "." + Suffix22));
    }

    [Theory]
    [InlineData("INV-42.", Suffix22, true)]
    [InlineData(".", Suffix22, false)]
    [InlineData("INV-42", Suffix22, false)]
    [InlineData("INV.42.", Suffix22, false)]
    [InlineData("INV-42.", "abcdefghijklmnopqrstu+", false)]
    public void OrderReferenceIsTheShapeCreateMakes(string? orderPart, string? suffix, bool valid)
    {
        // orderPart carries the dot. "." leaves an empty order part, "INV-42" has no dot,
        // "INV.42." has two dots, and a '+' inside the suffix is refused.
        Assert.Equal(valid, BraintreeOrderReferences.IsValid(orderPart + suffix));
    }

    [Fact]
    public void RefundIdTakesTokenCharactersDotsAndColonsUpToItsLimit()
    {
        Assert.True(BraintreeOrderReferences.IsValidRefundId("refund-1:a.b_C"));
        Assert.False(BraintreeOrderReferences.IsValidRefundId(""));
        Assert.False(BraintreeOrderReferences.IsValidRefundId("refund 1"));
        // A space is refused, and so are 101 characters, which is past the limit.
        Assert.False(BraintreeOrderReferences.IsValidRefundId(new string('r', 101)));
    }

    [Fact]
    public void NonceIsATokenUpToItsLimitAndNeverTrimmed()
    {
        // "tokencc_ab-1.X" is 14 characters, and 186 more make exactly 200, which is accepted; 201
        // is refused.
        Assert.True(BraintreeNonces.IsWellFormed("tokencc_ab-1.X" + new string('x', 186)));
        Assert.False(BraintreeNonces.IsWellFormed(new string('x', 201)));
        // A leading space makes the nonce fail rather than being trimmed away.
        Assert.False(BraintreeNonces.IsWellFormed(" tokencc_ab"));
        Assert.False(BraintreeNonces.IsWellFormed(null));
    }

    [Fact]
    public void FormBodyDecodesFieldsAndRefusesAMalformedBodyWhole()
    {
        var fields = BraintreeFormBody.Parse(Encoding.UTF8.GetBytes("a=1+2%2B3&&flag&a=second&b=%D0%B6&"));

        // '+' reads as a space and %2B as '+', so "1+2%2B3" gives "1 2+3". The empty segment
        // between the ampersands and the trailing '&' are skipped. "flag" with no '=' gets an
        // empty value, and the second "a" is ignored, so the first value wins.
        Assert.Equal(new Dictionary<string, string> { ["a"] = "1 2+3", ["flag"] = "", ["b"] = "ж" }, fields);
        // A body that fails to decode yields null as a whole, not a partial dictionary.
        Assert.Null(BraintreeFormBody.Parse(new byte[] { 0x61, 0x3D, 0xC3, 0x28 }));
        Assert.NotNull(BraintreeFormBody.Parse(Encoding.UTF8.GetBytes(string.Join('&', Enumerable.Range(0, 16)))));
        // "0&1&…&15" is 16 fields and parses; one more field makes the whole body null.
        Assert.Null(BraintreeFormBody.Parse(Encoding.UTF8.GetBytes(string.Join('&', Enumerable.Range(0, 17)))));
    }

    [Theory]
    [InlineData("application/x-www-form-urlencoded", true)]
    [InlineData(" Application/X-WWW-Form-Urlencoded ; charset=utf-8", true)]
    [InlineData("application/json", false)]
    [InlineData(null, false)]
    public void FormBodyKnowsTheFormContentTypeByItsMediaType(string? contentType, bool isForm)
    {
        // The media type is matched without regard to case or surrounding spaces, and parameters
        // after ';' are ignored.
        Assert.Equal(isForm, BraintreeFormBody.IsForm(contentType));
    }

    [Fact]
    public void CustomerIsSplitCleanedAndDroppedWhenNothingSurvives()
    {
        Assert.Equal(new BraintreeCustomerDetails("Ana", "Maria de Souza", "ana@example.com", "+1 (555) 010-9999"),
            BraintreeCustomers.From("  Ana \u0007 Maria\tde  Souza ", " ana@example.com ", " +1 (555) 010-9999 "));
        Assert.Equal(new BraintreeCustomerDetails("Cher", null, null, null),
            BraintreeCustomers.From("Cher", "Ana <ana@example.com>", "555-010x"));
        Assert.Equal(255, BraintreeCustomers.From(new string('n', 300), null, null)!.FirstName!.Length);
        // When no field survives, the whole customer is null rather than a record of nulls.
        Assert.Null(BraintreeCustomers.From(" ", "not-an-address", "1234"));
        Assert.Null(BraintreeCustomers.From(null, null, "1234567890123456"));
    }

    [Fact]
    public void LineItemsAreKeptOnlyWhenEveryLineIsUsableAndTheyTotalTheCharge()
    {
        PaymentInvoiceLine[] lines = [new("Hosting", 2, 500), new(" Domain\u0001 " + new string('d', 40), 1, 250)];

        var items = BraintreeLineItems.From(lines, 1250);

        // 2 × 500 + 1 × 250 = 1250 equals the charge, so the lines are kept. The second name loses
        // its control character and surrounding spaces and is cut to 35 characters: "Domain " plus
        // 28 'd's.
        Assert.Equal([new BraintreeLineItem("Hosting", 2, 500), new BraintreeLineItem("Domain " + new string('d', 28), 1, 250)], items);
        Assert.Null(BraintreeLineItems.From(lines, 1300));
        // A total of 1300 does not match, and neither is a fractional quantity kept, even though
        // 1.5 × 500 = 750.
        Assert.Null(BraintreeLineItems.From([new PaymentInvoiceLine("Hosting", 1.5m, 500)], 750));
        Assert.Null(BraintreeLineItems.From([new PaymentInvoiceLine("\u0001 ", 1, 500)], 500));
        // The product int.MaxValue × long.MaxValue overflows, and that gives null instead of an
        // exception.
        Assert.Null(BraintreeLineItems.From([new PaymentInvoiceLine("Big", int.MaxValue, long.MaxValue)], 1));
        // Even though 51 lines of 1 do total 51, that many lines is past the limit, so the whole
        // list is dropped.
        Assert.Null(BraintreeLineItems.From(Enumerable.Repeat(new PaymentInvoiceLine("Hosting", 1, 1), 51).ToList(), 51));
    }

    [Theory]
    [InlineData("ACME*HOSTING", true)]
    [InlineData("*ACME", false)]
    [InlineData("ACME*", false)]
    [InlineData("A*B*C", false)]
    [InlineData("ACMEHOSTING", false)]
    [InlineData("ACME*HOSTING-TOO-LONG-1", false)]
    [InlineData("ACME*H\u00d6STING", false)]
    public void DescriptorNameHasOneSeparatorWithTextOnEitherSide(string name, bool wellFormed)
    {
        // A name needs exactly one '*' with text on both sides. The 23-character name is too long,
        // and a non-ASCII letter is refused.
        Assert.Equal(wellFormed, BraintreeDescriptors.IsWellFormedName(name));
    }

    [Fact]
    public void ApiKeyIsPrintableAsciiWithoutAColonUpToItsLimit()
    {
        Assert.True(BraintreeApiKeys.IsWellFormed("sandbox_public_key"));
        Assert.False(BraintreeApiKeys.IsWellFormed(""));
        Assert.False(BraintreeApiKeys.IsWellFormed("public:key"));
        Assert.False(BraintreeApiKeys.IsWellFormed("public key"));
        // Spaces, colons, non-ASCII characters, an empty string and 129 characters are all
        // refused.
        Assert.False(BraintreeApiKeys.IsWellFormed("cl\u00e9"));
        Assert.False(BraintreeApiKeys.IsWellFormed(new string('k', 129)));
    }

    [Fact]
    public void CurrencyIsFoundByItsExactAlphaCode()
    {
        Assert.Equal(new BraintreeCurrency("JPY", "392"), BraintreeCurrencies.FromAlpha("JPY"));
        // The lookup is exact and case-sensitive, and currencies absent from the table give null
        // rather than an exception.
        Assert.Null(BraintreeCurrencies.FromAlpha("usd"));
        Assert.Null(BraintreeCurrencies.FromAlpha("RUB"));
    }

    [Fact]
    public void StatusWordsRoundTripAndUnknownWordsReadAsUnknown()
    {
        foreach (var status in Enum.GetValues<BraintreeTransactionStatus>())
        {
            // Every declared status must survive WordOf and then ReadTransactionStatus unchanged.
            Assert.Equal(status, BraintreeWire.ReadTransactionStatus(BraintreeWire.WordOf(status)));
        }

        Assert.Equal("SUBMITTED_FOR_SETTLEMENT", BraintreeWire.WordOf(BraintreeTransactionStatus.SubmittedForSettlement));
        // The read is case-sensitive, so a lower-case word reads as Unknown, while an undeclared
        // enum value makes WordOf throw.
        Assert.Equal(BraintreeTransactionStatus.Unknown, BraintreeWire.ReadTransactionStatus("settled"));
        Assert.Throws<ArgumentOutOfRangeException>(() => BraintreeWire.WordOf((BraintreeTransactionStatus)99));
        Assert.Equal(BraintreeErrorClass.Authorization, BraintreeWire.ReadErrorClass("AUTHORIZATION"));
        Assert.Equal(BraintreeErrorClass.Unknown, BraintreeWire.ReadErrorClass("validation"));
    }

    [Theory]
    [InlineData("Authorized", "Pending", false, true)]
    [InlineData("Authorizing", "Pending", false, false)]
    [InlineData("SettlementPending", "Pending", false, true)]
    [InlineData("Unknown", "Pending", false, false)]
    [InlineData("SubmittedForSettlement", "Paid", false, true)]
    [InlineData("Settling", "Paid", true, false)]
    [InlineData("Settled", "Paid", true, false)]
    [InlineData("SettlementConfirmed", "Paid", true, false)]
    [InlineData("Failed", "Declined", false, false)]
    [InlineData("GatewayRejected", "Declined", false, false)]
    [InlineData("ProcessorDeclined", "Declined", false, false)]
    [InlineData("SettlementDeclined", "Declined", false, false)]
    [InlineData("AuthorizationExpired", "Declined", false, false)]
    [InlineData("Voided", "Declined", false, false)]
    public void StatusGivesItsVerdictAndWhetherItIsRefundedOrReversed(string name, string verdict, bool refundable,
        bool reversible)
    {
        var status = Enum.Parse<BraintreeTransactionStatus>(name);

        Assert.Equal(Enum.Parse<BraintreeVerdict>(verdict), BraintreeTransactionStatuses.VerdictOf(status));
        Assert.Equal(refundable, BraintreeTransactionStatuses.IsRefundable(status));
        Assert.Equal(reversible, BraintreeTransactionStatuses.IsReversible(status));
    }

    [Fact]
    public void VerdictOfAnUndeclaredStatusThrows()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => BraintreeTransactionStatuses.VerdictOf((BraintreeTransactionStatus)99));
    }
}
