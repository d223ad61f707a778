// Stand-in for Braintree's GraphQL API, which can't be reached here: an HttpMessageHandler that keeps one
// merchant's transactions in memory and answers the operations the plugin sends, as the sandbox does.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace Braintree.StandIn;

/// <summary>
/// One merchant's account: made with its keys and the currency it charges in. Every answer carries
/// the request it answers.
/// </summary>
public sealed class BraintreeGraphQlStandIn(string publicKey, string privateKey, string currency) : HttpMessageHandler
{
    private const string SubmittedForSettlement = "SUBMITTED_FOR_SETTLEMENT";
    private const string Authorized = "AUTHORIZED";

    private readonly Dictionary<string, Transaction> _transactions = new(StringComparer.Ordinal);
    // Each nonce issued, and whether it has been used.
    private readonly Dictionary<string, bool> _nonces = new(StringComparer.Ordinal);
    private readonly List<string> _operations = [];
    private readonly Lock _gate = new();

    /// <summary>The operations answered so far, in order.</summary>
    public IReadOnlyList<string> Operations
    {
        get
        {
            lock (_gate)
            {
                return [.. _operations];
            }
        }
    }

    /// <summary>What Drop-in does in the buyer's browser: a fresh nonce, good for one charge.</summary>
    public string IssueNonce()
    {
        lock (_gate)
        {
            var nonce = "tokencc_" + NewId();
            _nonces[nonce] = false;
            return nonce;
        }
    }

    /// <summary>The settlement batch: a transaction submitted for settlement is settled.</summary>
    public void Settle(string transactionId)
    {
        lock (_gate)
        {
            var transaction = _transactions[transactionId];
            transaction.Status = transaction.Status == SubmittedForSettlement
                ? "SETTLED"
                : throw new InvalidOperationException($"A {transaction.Status} transaction does not settle.");
        }
    }

    /// <summary>The (bt_signature, bt_payload) pair Braintree posts about a transaction.</summary>
    public (string Signature, string Payload) Notify(string kind, string transactionId)
    {
        string orderId;
        lock (_gate)
        {
            orderId = _transactions[transactionId].OrderId;
        }

        var document = new XElement("notification",
            new XElement("kind", kind),
            new XElement("subject",
                new XElement("transaction", new XElement("id", transactionId), new XElement("order-id", orderId))));
        var payload = Convert.ToBase64String(Encoding.UTF8.GetBytes(document.ToString(SaveOptions.DisableFormatting)));
        return (Sign(payload), payload);
    }

    /// <summary>
    /// A webhook signature: the public key, '|', and the lower-case hex HMAC-SHA1 of the payload keyed
    /// with the SHA-1 of the private key.
    /// </summary>
    public string Sign(string payload) =>
        publicKey + "|" + Convert.ToHexStringLower(HMACSHA1.HashData(
            SHA1.HashData(Encoding.UTF8.GetBytes(privateKey)), Encoding.UTF8.GetBytes(payload)));

    /// <summary>
    /// Each request is answered by its operationName alone: the query text, request URI and HTTP
    /// method are never read, whereas a real GraphQL server runs the query document it is sent.
    /// </summary>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(publicKey + ":" + privateKey));
        var status = HttpStatusCode.OK;
        JsonObject answer;
        try
        {
            if (request.Headers.Authorization?.ToString() != expected)
            {
                status = HttpStatusCode.Unauthorized;
                throw new GraphQlError("AUTHENTICATION");
            }

            var body = JsonNode.Parse(await request.Content!.ReadAsStringAsync(ct));
            var operation = (string?)body?["operationName"] ?? throw new GraphQlError("VALIDATION");
            lock (_gate)
            {
                _operations.Add(operation);
                answer = new JsonObject { ["data"] = Answer(operation, body!["variables"]) };
            }
        }
        catch (GraphQlError error)
        {
            answer = new JsonObject
            {
                ["errors"] = new JsonArray(new JsonObject
                {
                    ["message"] = error.Message,
                    ["extensions"] = new JsonObject { ["errorClass"] = error.ErrorClass, ["legacyCode"] = error.LegacyCode },
                }),
            };
        }

        return new HttpResponseMessage(status)
        {
            RequestMessage = request,
            Content = new StringContent(answer.ToJsonString(), Encoding.UTF8, "application/json"),
        };
    }

    private JsonObject Answer(string operation, JsonNode? variables) => operation switch
    {
        "Ping" => new JsonObject { ["ping"] = "pong" },
        "CreateClientToken" => new JsonObject
        {
            ["createClientToken"] = new JsonObject { ["clientToken"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)) },
        },
        "ChargePaymentMethod" => new JsonObject
        {
            ["chargePaymentMethod"] = new JsonObject { ["transaction"] = Charge(variables?["input"]).ToJson(currency) },
        },
        "FindTransaction" => new JsonObject
        {
            ["search"] = new JsonObject
            {
                ["transactions"] = new JsonObject
                {
                    ["edges"] = new JsonArray([.. _transactions.Values
                        .Where(t => t.OrderId == Text(variables?["input"]?["orderId"]?["is"]))
                        .Select(t => new JsonObject { ["node"] = t.ToJson(currency) })]),
                },
            },
        },
        "GetTransaction" => new JsonObject
        {
            ["node"] = _transactions.GetValueOrDefault(Text(variables?["id"]))?.ToJson(currency),
        },
        "RefundTransaction" => new JsonObject
        {
            ["refundTransaction"] = new JsonObject { ["refund"] = Refund(variables?["input"]).ToJson(currency) },
        },
        "ReverseTransaction" => new JsonObject
        {
            ["reverseTransaction"] = new JsonObject { ["reversal"] = Reverse(variables?["input"]) },
        },
        _ => throw new GraphQlError("NOT_IMPLEMENTED"),
    };

    private Transaction Charge(JsonNode? input)
    {
        var nonce = Text(input?["paymentMethodId"]);
        if (!_nonces.TryGetValue(nonce, out var used))
        {
            throw new GraphQlError("VALIDATION", "91565");
        }

        if (used)
        {
            throw new GraphQlError("VALIDATION", "91564");
        }

        _nonces[nonce] = true;
        var amount = Amount(input?["transaction"]?["amount"]);
        // As in Braintree's sandbox, amounts from 2000.00 to 2999.99 are declined by the processor.
        var status = amount is >= 2000m and < 3000m ? "PROCESSOR_DECLINED" : SubmittedForSettlement;
        var transaction = new Transaction(NewId(), Text(input?["transaction"]?["orderId"]), amount) { Status = status };
        _transactions[transaction.Id] = transaction;
        return transaction;
    }

    private Transaction Refund(JsonNode? input)
    {
        var transaction = Find(input?["transactionId"]);
        if (transaction.Status is not ("SETTLING" or "SETTLED" or "SETTLEMENT_CONFIRMED"))
        {
            throw new GraphQlError("VALIDATION", "91506");
        }

        var amount = Amount(input?["refund"]?["amount"]);
        if (amount > transaction.Amount - transaction.Refunds.Sum(r => r.Amount))
        {
            throw new GraphQlError("VALIDATION", "91521");
        }

        var refund = new Transaction(NewId(), Text(input?["refund"]?["orderId"]), amount);
        transaction.Refunds.Add(refund);
        return refund;
    }

    private JsonObject Reverse(JsonNode? input)
    {
        var transaction = Find(input?["transactionId"]);
        // A settled transaction is refused here, whereas Braintree's reverseTransaction refunds a
        // settled transaction instead of voiding it.
        if (transaction.Status is not (SubmittedForSettlement or Authorized))
        {
            throw new GraphQlError("VALIDATION", "91504");
        }

        transaction.Status = "VOIDED";
        return new JsonObject { ["id"] = transaction.Id, ["status"] = transaction.Status };
    }

    private Transaction Find(JsonNode? id) =>
        _transactions.GetValueOrDefault(Text(id)) ?? throw new GraphQlError("NOT_FOUND");

    private static string Text(JsonNode? node) =>
        node?.GetValueKind() == System.Text.Json.JsonValueKind.String ? (string)node! : throw new GraphQlError("VALIDATION");

    private static decimal Amount(JsonNode? node) =>
        decimal.TryParse(Text(node), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var amount) && amount > 0
            ? amount
            : throw new GraphQlError("VALIDATION", "81503");

    private static string NewId() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(5));

    /// <summary>A transaction, or a refund on one, in the account's currency.</summary>
    private sealed record Transaction(string Id, string OrderId, decimal Amount)
    {
        public string Status { get; set; } = SubmittedForSettlement;

        public List<Transaction> Refunds { get; } = [];

        public JsonObject ToJson(string currency) => new()
        {
            ["id"] = Id,
            ["status"] = Status,
            ["orderId"] = OrderId,
            ["amount"] = new JsonObject { ["value"] = Amount.ToString(CultureInfo.InvariantCulture), ["currencyIsoCode"] = currency },
            ["refunds"] = new JsonArray([.. Refunds.Select(r => r.ToJson(currency))]),
        };
    }

    /// <summary>An error Braintree answers in place of data.</summary>
    private sealed class GraphQlError(string errorClass, string? legacyCode = null)
        : Exception($"Braintree refused the request: {errorClass} {legacyCode}".TrimEnd())
    {
        public string ErrorClass { get; } = errorClass;

        public string? LegacyCode { get; } = legacyCode;
    }
}
