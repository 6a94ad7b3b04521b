namespace Renrelia.Hostpanel.Plugins.AaPanel.Domain;

internal sealed record AaPanelFtpUser(long Id, long SiteId, string Name);
