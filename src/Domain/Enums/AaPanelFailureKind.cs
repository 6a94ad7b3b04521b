namespace Renrelia.Hostpanel.Plugins.AaPanel.Domain.Enums;

/// <summary>The ways a call to the panel can fail to come back with an answer the plugin can use.</summary>
internal enum AaPanelFailureKind
{
    TransportFailed,
    TimedOut,
    ResponseTooLarge,
    UnexpectedHost,
    UnexpectedStatus,
    ApiDisabled,
    CredentialsRejected,
    AddressNotAllowed,
    LockedOut,
    MalformedAnswer,
    UnrecognisedRefusal,
}
