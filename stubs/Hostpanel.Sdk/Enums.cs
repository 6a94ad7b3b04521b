// Stands in for the host program's SDK, which can't be had: the enumerations the plug-in reads and answers with.
namespace Hostpanel.Sdk.Plugins.Enums;

/// <summary>Why a panel, or the plug-in before asking it, declined an operation.</summary>
public enum PanelRefusalReason
{
    RequestRejected,
    UsernameRejected,
    PasswordRejected,
    DomainRejected,
    PackageRejected,
    InvalidUsername,
    WeakPassword,
    DomainTaken,
    UnsupportedPhpVersion,
    CommandFailed,
}

/// <summary>The level an account is held at: a hosting account of its own, or an alias of another.</summary>
public enum PanelAccountLevel
{
    Standard,
    Alias,
}

/// <summary>Why a connection test failed.</summary>
public enum PanelConnectionOutcome
{
    Misconfigured,
    InvalidHostname,
    Unreachable,
    AccessDenied,
    UnexpectedResponse,
}

/// <summary>What went wrong with an HTTP exchange made through <c>PluginHttp</c>.</summary>
public enum PluginHttpFault
{
    Transport,
    TimedOut,
    ResponseTooLarge,
    UnexpectedHost,
}
