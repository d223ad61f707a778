using System.Text.Json;

using Hostpanel.Sdk.Plugins.Store;

namespace Renrelia.Hostpanel.Plugins.Braintree.Application;

/// <summary>
/// Keeps the orders waiting for their payment, keyed by the payment reference, in the plugin
/// store. An entry expires on its own rather than being deleted when the payment finishes, so an
/// answer that arrives twice still finds the order it belongs to.
/// </summary>
/// <param name="store">The store of the plugin.</param>
internal sealed class BraintreePendingOrderStore(IPluginStoreAdvanced store)
{
    /// <summary>
    /// The prefix every entry is stored under, so an order never collides with the claim on it.
    /// </summary>
    private const string KeyPrefix = "order:";

    /// <summary>
    /// The prefix the claim on an order is stored under, apart from the entry holding it.
    /// </summary>
    private const string ClaimPrefix = "claim:";

    /// <summary>
    /// The value a held claim stands for; its presence is the whole of what it says.
    /// </summary>
    private const string ClaimValue = "1";

    /// <summary>
    /// How long an order is kept before it expires.
    /// </summary>
    public static readonly TimeSpan Retention = TimeSpan.FromHours(24);

    /// <summary>
    /// How long the claim on an order holds, so a worker that stops before releasing it does not
    /// keep the order held for good.
    /// </summary>
    public static readonly TimeSpan ClaimDuration = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Stores the order, replacing an earlier one for the same reference.
    /// </summary>
    /// <param name="reference">The Braintree order id, also the payment reference.</param>
    /// <param name="order">The charge details to remember.</param>
    /// <param name="ct">The token that stops the work.</param>
    /// <returns>A task that completes once the entry is written.</returns>
    public async Task SaveAsync(string reference,
                                BraintreePendingOrder order,
                                CancellationToken ct)
        => await store.SetAsync(KeyPrefix + reference,
                                JsonSerializer.Serialize(order),
                                Retention,
                                ct);

    /// <summary>
    /// Holds the answer on an order for a short while, if nothing holds it now, so the same
    /// answer is handled once. The claim has its own lifetime, apart from the order's.
    /// </summary>
    /// <param name="reference">The Braintree order id.</param>
    /// <param name="ct">The token that stops the work.</param>
    /// <returns><c>true</c> when this call now holds the claim; <c>false</c> when another one
    /// already holds it.</returns>
    public async Task<bool> TryClaimAsync(string reference, CancellationToken ct)
        => await store.SetIfAbsentAsync(ClaimPrefix + reference, ClaimValue, ClaimDuration, ct);

    /// <summary>
    /// Releases the claim on an order.
    /// </summary>
    /// <param name="reference">The Braintree order id.</param>
    /// <param name="ct">The token that stops the work.</param>
    /// <returns>A task that completes once the claim is gone.</returns>
    public async Task ReleaseClaimAsync(string reference, CancellationToken ct)
        => await store.RemoveAsync(ClaimPrefix + reference, ct);

    /// <summary>
    /// Reads back an order remembered for this reference, or <c>null</c> when none is stored or
    /// the stored entry cannot be read.
    /// </summary>
    /// <param name="reference">The Braintree order id, also the payment reference.</param>
    /// <param name="ct">The token that stops the work.</param>
    /// <returns>The remembered charge details, or <c>null</c>.</returns>
    public async Task<BraintreePendingOrder?>
        FindAsync(string reference, CancellationToken ct)
    {
        // The key must carry the same prefix SaveAsync wrote under, or a saved order is never
        // found.
        var json = await store.GetAsync(KeyPrefix + reference, ct);
        // A missing entry and an unreadable one both come back as null, so a caller cannot tell
        // the two apart.
        if (json is null)
            return null;

        try
        {
            // A property absent from the stored text takes its default, so a missing AmountMinor
            // reads back as 0 and missing Customer or Lines as null. A stored JSON null also
            // yields null.
            return JsonSerializer.Deserialize<BraintreePendingOrder>(json);
        }
        catch (JsonException)
        {
            // An entry that no longer parses counts as no order rather than raising. Nothing
            // removes it here, so it stays until its 24-hour retention runs out.
            return null;
        }
    }

    /// <summary>
    /// Takes a remembered order away.
    /// </summary>
    /// <param name="reference">The Braintree order id.</param>
    /// <param name="ct">The token that stops the work.</param>
    /// <returns>A task that completes once nothing is waiting for that reference.</returns>
    public async Task RemoveAsync(string reference, CancellationToken ct)
        => await store.RemoveAsync(KeyPrefix + reference, ct);
}
