namespace Renrelia.Hostpanel.Plugins.AaPanel.Domain;

internal sealed record AaPanelCreatedSite(long SiteId, bool FtpCreated);
