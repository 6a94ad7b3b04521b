/*
 * Through AaPanelAccountCommand, finds the site an account reference names and sets its PHP
 * version to the package's code; a reference that names no account is answered with NotFound.
 */
using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.AaPanel.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Application.Operations;

/// <summary>Moves an account to another plan: its website to another PHP version.</summary>
internal sealed class AaPanelPackageChange
{
    public Task<PanelActionResult> RunAsync(
        IAaPanelApi api, AaPanelAccountRef reference, string phpVersion, CancellationToken ct) =>
        AaPanelAccountCommand.RunAsync(
            api, reference, PanelActionResult.NotFound(),
            (site, _) => api.SetPhpVersionAsync(site, phpVersion, ct), ct);
}
