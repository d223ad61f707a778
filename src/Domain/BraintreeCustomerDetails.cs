namespace Renrelia.Hostpanel.Plugins.Braintree.Domain;

/// <summary>
/// The optional billing details the invoice carries, ready for Drop-in. Each part is either present and
/// well formed, or absent.
/// </summary>
internal sealed record BraintreeCustomerDetails(string? FirstName, string? LastName, string? Email, string? PhoneNumber);
