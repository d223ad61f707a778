// Stand-in for the hosting panel's plugin SDK, which no registry serves: only what the plugin calls.
namespace Hostpanel.Sdk.Plugins.Store;

/// <summary>The panel's key-value store for a plugin; each entry expires after its time to live.</summary>
public interface IPluginStore
{
    Task<string?> GetAsync(string key, CancellationToken ct);

    Task SetAsync(string key, string value, TimeSpan timeToLive, CancellationToken ct);

    Task RemoveAsync(string key, CancellationToken ct);
}

/// <summary>A store that can also write a key only while it is absent.</summary>
public interface IPluginStoreAdvanced : IPluginStore
{
    /// <returns>True when the key was absent and is now written.</returns>
    Task<bool> SetIfAbsentAsync(string key, string value, TimeSpan timeToLive, CancellationToken ct);
}
