namespace Renrelia.Hostpanel.Plugins.AaPanel.Domain;

internal sealed record AaPanelSite(
    long Id,
    string Name,
    string Path,
    bool Running,
    string PhpVersion,
    string Note);
