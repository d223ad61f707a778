// Stand-in for the hosting panel's plugin SDK, which no registry serves: only what the plugin calls.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Hostpanel.Sdk.Base;

/// <summary>
/// The base a payment plugin is built on: it knows the plugin's id and reads the plugin's settings.
/// </summary>
public abstract class PaymentGatewayBase
{
    private readonly IConfigurationSection _settings;

    /// <summary>The settings are the section of the configuration named after the plugin id.</summary>
    protected PaymentGatewayBase(string pluginId, IConfiguration configuration, ILogger logger)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(pluginId);
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(logger);
        _settings = configuration.GetSection(pluginId);
    }

    /// <summary>The plugin's setting under <paramref name="key"/>, or null when it is not set.</summary>
    protected string? GetConfig(string key) => _settings[key];
}
