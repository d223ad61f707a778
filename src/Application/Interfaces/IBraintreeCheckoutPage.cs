namespace Renrelia.Hostpanel.Plugins.Braintree.Application.Interfaces;

/// <summary>
/// Renders the page the customer is sent to so the plugin can collect the card itself.
/// </summary>
internal interface IBraintreeCheckoutPage
{
    /// <summary>
    /// Renders the page for the information the panel presented the plugin with.
    /// </summary>
    /// <param name="view">What the page carries.</param>
    /// <returns>The rendered page.</returns>
    byte[] Render(BraintreeCheckoutView view);
}
