// Stand-in for the hosting panel's host part: the HTTP clients the panel hands a plugin.
namespace Hostpanel.Panel;

/// <summary>Hands out clients over one handler, which the clients do not dispose.</summary>
public sealed class PanelHttpClientFactory(HttpMessageHandler handler) : IHttpClientFactory
{
    public HttpClient CreateClient(string name) => new(handler, disposeHandler: false);
}
