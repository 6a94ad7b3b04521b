using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.AaPanel.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Application.Operations;

/// <summary>
/// One panel command on the account a reference names, shared by the operations that take an account by
/// its reference: the account is read first, and the panel's answer becomes the host's.
/// </summary>
internal static class AaPanelAccountCommand
{
    /// <summary>
    /// <paramref name="whenMissing"/> where the account is not complete; otherwise the command's accepted
    /// answer is done and a refused one is refused with the panel's reason.
    /// </summary>
    public static async Task<PanelActionResult> RunAsync(
        IAaPanelApi api,
        AaPanelAccountRef reference,
        PanelActionResult whenMissing,
        Func<AaPanelSite, AaPanelFtpUser, Task<AaPanelResult>> command,
        CancellationToken ct)
    {
        if (await AaPanelAccountReader.FindAsync(api, reference, ct) is not var (site, ftpUser))
        {
            return whenMissing;
        }

        var result = await command(site, ftpUser);
        return result.Outcome == AaPanelOutcome.Accepted
            ? PanelActionResult.Done()
            : PanelActionResult.Refused(result.Refusal);
    }
}
