using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.AaPanel.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Application.Operations;

/// <summary>Suspends an account by stopping its website, and lifts that by starting it again.</summary>
internal sealed class AaPanelSiteSuspension
{
    public Task<PanelActionResult> RunAsync(
        IAaPanelApi api, AaPanelAccountRef reference, bool suspended, CancellationToken ct) =>
        AaPanelAccountCommand.RunAsync(
            api, reference, PanelActionResult.NotFound(),
            (site, _) => api.SetSiteRunningAsync(site, running: !suspended, ct), ct);
}
