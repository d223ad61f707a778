// Stand-in for the hosting panel's host part: the plugin store the panel hands a plugin, kept in memory.
using Hostpanel.Sdk.Plugins.Store;

namespace Hostpanel.Panel;

/// <summary>A plugin store in memory, whose entries expire after their time to live on the given clock.</summary>
public sealed class InMemoryPluginStore(TimeProvider clock) : IPluginStoreAdvanced
{
    private readonly Dictionary<string, (string Value, DateTimeOffset Expires)> _entries = new(StringComparer.Ordinal);
    private readonly Lock _gate = new();

    public Task<string?> GetAsync(string key, CancellationToken ct)
    {
        lock (_gate)
        {
            return Task.FromResult(Live(key) ? _entries[key].Value : null);
        }
    }

    public Task SetAsync(string key, string value, TimeSpan timeToLive, CancellationToken ct)
    {
        lock (_gate)
        {
            _entries[key] = (value, clock.GetUtcNow() + timeToLive);
        }

        return Task.CompletedTask;
    }

    public Task<bool> SetIfAbsentAsync(string key, string value, TimeSpan timeToLive, CancellationToken ct)
    {
        lock (_gate)
        {
            if (Live(key))
            {
                return Task.FromResult(false);
            }

            _entries[key] = (value, clock.GetUtcNow() + timeToLive);
            return Task.FromResult(true);
        }
    }

    public Task RemoveAsync(string key, CancellationToken ct)
    {
        lock (_gate)
        {
            _entries.Remove(key);
        }

        return Task.CompletedTask;
    }

    // An expired entry is dropped when it is next looked at.
    private bool Live(string key)
    {
        if (!_entries.TryGetValue(key, out var entry))
        {
            return false;
        }

        if (entry.Expires > clock.GetUtcNow())
        {
            return true;
        }

        _entries.Remove(key);
        return false;
    }
}
