// Stand-in for the hosting panel's plugin SDK, which no registry serves: only what the plugin calls.
using System.Text;
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Endpoints;

/// <summary>A plugin that answers calls to its own routes.</summary>
public interface IPluginEndpoints
{
    Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct);
}

/// <summary>One call the panel passes on to a plugin's route.</summary>
/// <param name="Host">The panel's services the plugin may use while answering.</param>
public sealed record PluginCall(
    PluginArea Area,
    PluginRouteMethod Method,
    string Route,
    IReadOnlyDictionary<string, string[]> Query,
    string Language,
    string? ContentType,
    ReadOnlyMemory<byte> Body,
    object? Host);

/// <summary>A plugin's answer, as the panel sends it on.</summary>
public sealed record PluginReply(int Status, string? Code, byte[] Body, string ContentType)
{
    /// <summary>An error answer carrying only its code.</summary>
    public static PluginReply Problem(int status, string code) =>
        new(status, code, Encoding.UTF8.GetBytes(code), "text/plain; charset=utf-8");

    /// <summary>An answer whose body the plugin made itself.</summary>
    public static PluginReply Raw(int status, byte[] body, string contentType) => new(status, null, body, contentType);
}
