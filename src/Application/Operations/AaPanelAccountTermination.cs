/*
 * Terminates an account: AaPanelAccountCommand finds the site the reference names, and that site
 * is then deleted, with a log line saying whether the panel accepted. AlreadyDone is the answer
 * handed over for a reference that names no account, which RuleTests shows for one that does not
 * parse, so terminating twice is no error.
 */
using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.AaPanel.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Application.Operations;

/// <summary>
/// Removes an account: its website, and with it the FTP account. An account that is not there is already
/// removed.
/// </summary>
internal sealed class AaPanelAccountTermination
{
    private readonly ILogger _logger;

    public AaPanelAccountTermination(ILogger logger)
    {
        _logger = logger;
    }

    public Task<PanelActionResult> RunAsync(
        IAaPanelApi api, AaPanelAccountRef reference, PanelService service, CancellationToken ct) =>
        AaPanelAccountCommand.RunAsync(
            api, reference, PanelActionResult.AlreadyDone(),
            (site, _) => DeleteAsync(api, site, service.ServiceId, ct), ct);

    /// <summary>
    /// Hands back the panel's result unchanged, so a refusal is only logged here, not classified.
    /// JobTests checks that the delete request carries ftp=1.
    /// </summary>
    private async Task<AaPanelResult> DeleteAsync(IAaPanelApi api, AaPanelSite site, int serviceId, CancellationToken ct)
    {
        var deleted = await api.DeleteSiteAsync(site, ct);
        if (deleted.Outcome == AaPanelOutcome.Accepted)
        {
            _logger.LogInformation("aaPanel account of service {ServiceId} deleted.", serviceId);
        }
        else
        {
            _logger.LogWarning(
                "aaPanel refused to delete the account of service {ServiceId} ({Reason}).",
                serviceId, deleted.Refusal);
        }

        return deleted;
    }
}
