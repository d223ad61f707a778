// Stand-in for the hosting panel's plugin SDK, which no registry serves: only what the plugin calls.
namespace Hostpanel.Sdk.Plugins.Host;

/// <summary>The panel's payment services a plugin may call while it answers a route.</summary>
public interface IPluginHostPaymentApi
{
    /// <summary>Has the panel read the order's payment from the plugin again.</summary>
    Task RequestOrderReadAsync(string orderId, CancellationToken ct);
}
