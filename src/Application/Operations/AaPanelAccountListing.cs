using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.AaPanel.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Application.Operations;

/// <summary>
/// The accounts on the panel: each FTP account that belongs to a listed website, with that website's PHP
/// version as its plan. A website without an FTP account, or an FTP account without its website, is none.
/// </summary>
internal sealed class AaPanelAccountListing
{
    public async Task<PanelAccountListResult> RunAsync(IAaPanelApi api, CancellationToken ct)
    {
        var sites = await api.ListSitesAsync(ct);
        var ftpUsers = await api.ListFtpUsersAsync(ct);

        var accounts = ftpUsers.Join(
                sites,
                user => user.SiteId,
                site => site.Id,
                (user, site) =>
                {
                    var reference = AaPanelAccountRef.Create(user.Name, site.Name);
                    return new PanelAccount(reference.Text, user.Name, reference.Domain, site.PhpVersion, !site.Running);
                })
            .ToList();

        return PanelAccountListResult.Page(accounts);
    }
}
