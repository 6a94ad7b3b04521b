/*
 * Through AaPanelAccountCommand, finds the account a reference names and sets the password of its
 * FTP user, whose id JobTests sees in SetUserPassword. A reference that names no account is
 * answered with NotFound.
 */
using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.AaPanel.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Application.Operations;

/// <summary>Sets an account's password: the password of its FTP account.</summary>
internal sealed class AaPanelPasswordChange
{
    public Task<PanelActionResult> RunAsync(
        IAaPanelApi api, AaPanelAccountRef reference, string password, CancellationToken ct) =>
        AaPanelAccountCommand.RunAsync(
            api, reference, PanelActionResult.NotFound(),
            (_, ftpUser) => api.SetFtpPasswordAsync(ftpUser, password, ct), ct);
}
