using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.AaPanel.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Application;

/// <summary>
/// Reads the account a service names — its website, found by the domain, and its FTP account, found
/// by the username — the same way for every operation that takes an account by its reference.
/// </summary>
internal static class AaPanelAccountReader
{
    /// <summary>
    /// Both lookups always run, even when the site is missing, so the result can hold a site
    /// without its FTP account, an FTP account without its site, both, or neither.
    /// </summary>
    public static async Task<AaPanelAccount> ReadAsync(
        IAaPanelApi api, AaPanelAccountRef reference, CancellationToken ct)
    {
        var site = await api.FindSiteAsync(reference.Domain, ct);
        var ftpUser = await api.FindFtpUserAsync(reference.Username, ct);

        return new AaPanelAccount(site, ftpUser);
    }

    /// <summary>
    /// A half-made account counts as missing here: the pair is returned only when the account is
    /// complete and both parts were found.
    /// </summary>
    public static async Task<(AaPanelSite Site, AaPanelFtpUser FtpUser)?> FindAsync(
        IAaPanelApi api, AaPanelAccountRef reference, CancellationToken ct)
    {
        var account = await ReadAsync(api, reference, ct);

        return account is { IsComplete: true, Site: { } site, FtpUser: { } ftpUser }
            ? (site, ftpUser)
            : null;
    }

    /// <summary>
    /// Null when the service's provisioning reference does not parse.
    /// </summary>
    public static AaPanelAccountRef? ReferenceOf(PanelService service) =>
        AaPanelAccountRef.TryParse(service.ProvisioningRef);
}
