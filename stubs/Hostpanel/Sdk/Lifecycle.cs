// Stand-in for the hosting panel's plugin SDK, which no registry serves: only what the plugin calls.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Lifecycle;

/// <summary>A plugin that can report its health.</summary>
public interface IPluginStatus
{
    Task<PluginStatusReport> GetStatusAsync(CancellationToken ct);
}

/// <summary>A plugin's health, with the line the panel shows beside it.</summary>
public sealed record PluginStatusReport(PluginHealth Health, string Message);
