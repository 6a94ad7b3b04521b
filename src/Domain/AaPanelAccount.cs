namespace Renrelia.Hostpanel.Plugins.AaPanel.Domain;

/// <summary>
/// A hosting account as the panel holds it: the website, and the FTP account made for that website.
/// </summary>
internal sealed record AaPanelAccount(AaPanelSite Site, AaPanelFtpUser FtpUser)
{
    /// <summary>Whether both halves are there and the FTP account belongs to the website.</summary>
    public bool IsComplete => Site is not null && FtpUser is not null && FtpUser.SiteId == Site.Id;
}
