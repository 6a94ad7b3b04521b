namespace Renrelia.Hostpanel.Plugins.AaPanel.Domain.Enums;

/// <summary>Whether the panel did what it was asked, or read the request and declined it.</summary>
internal enum AaPanelOutcome
{
    Accepted,
    Refused,
}
