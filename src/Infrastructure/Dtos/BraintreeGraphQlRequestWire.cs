/*
 * Request body with the GraphQL members operationName, query and variables; variables is typed
 * object, so whatever runtime type is passed gets serialized.
 */
namespace Renrelia.Hostpanel.Plugins.Braintree.Infrastructure.Dtos;

using System.Text.Json.Serialization;

internal sealed record BraintreeGraphQlRequestWire(
    [property: JsonPropertyName("operationName")]
    string OperationName,
    [property: JsonPropertyName("query")]
    string Query,
    [property: JsonPropertyName("variables")]
    object Variables);
