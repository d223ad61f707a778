// Stand-in for the hosting panel's plugin SDK, which no registry serves: only what the plugin calls.
namespace Hostpanel.Sdk.Plugins.Enums;

/// <summary>Where a call to a plugin's route comes from.</summary>
public enum PluginArea
{
    /// <summary>The public callback routes a buyer or a provider reaches.</summary>
    Public = 1,

    /// <summary>The panel's own scheduled work.</summary>
    Cron = 2
}

/// <summary>The HTTP method of a call to a plugin's route.</summary>
public enum PluginRouteMethod
{
    Get = 1,
    Post = 2
}

/// <summary>Where a payment stands, as the panel reads it.</summary>
public enum GatewayPaymentState
{
    NotCharged = 1,
    Pending = 2,
    Paid = 3,
    Failed = 4
}

/// <summary>How the buyer is taken through a payment session.</summary>
public enum PaymentSessionKind
{
    /// <summary>The buyer is sent to a page the plugin serves.</summary>
    HostedPage = 1
}

/// <summary>What came of asking a plugin to cancel a payment.</summary>
public enum PaymentCancelOutcome
{
    Cancelled = 1,
    AlreadyResolved = 2,
    NoOpen = 3
}

/// <summary>The health a plugin reports.</summary>
public enum PluginHealth
{
    Healthy = 1,
    Unhealthy = 2
}

/// <summary>Why a call through <c>PluginHttp</c> did not give a usable answer.</summary>
public enum PluginHttpFault
{
    /// <summary>The request could not be sent, or the answer could not be read.</summary>
    Failed = 1,

    /// <summary>The timeout ran out.</summary>
    TimedOut = 2,

    /// <summary>The answer was longer than allowed.</summary>
    Oversized = 3,

    /// <summary>The answer came from another scheme, host or port than the endpoint.</summary>
    RedirectedAway = 4
}
