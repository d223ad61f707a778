// Stand-in for the hosting panel's host part: the payment services the panel offers a plugin's route.
using Hostpanel.Sdk.Plugins.Host;
using Hostpanel.Sdk.Plugins.Payment;

namespace Hostpanel.Panel;

/// <summary>Reads an order's payment from the plugin when asked, and keeps what it read.</summary>
public sealed class PanelPaymentApi(IPaymentPlugin plugin) : IPluginHostPaymentApi
{
    private readonly Dictionary<string, GatewayPaymentStatus> _reads = new(StringComparer.Ordinal);

    /// <summary>The last status read for each order.</summary>
    public IReadOnlyDictionary<string, GatewayPaymentStatus> Reads => _reads;

    public async Task RequestOrderReadAsync(string orderId, CancellationToken ct)
        => _reads[orderId] = await plugin.GetStatusAsync(orderId, ct);
}
