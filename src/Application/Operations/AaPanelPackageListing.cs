using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.AaPanel.Application.Interfaces;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Application.Operations;

/// <summary>The plans on offer: one for each PHP version the panel lists, in the panel's order.</summary>
internal sealed class AaPanelPackageListing
{
    public async Task<ValueResult<IReadOnlyList<PanelPackageDetails>, PanelRefusalReason>> RunAsync(
        IAaPanelApi api, CancellationToken ct) =>
        ValueResult<IReadOnlyList<PanelPackageDetails>, PanelRefusalReason>.Ok(
            (await api.ListPhpVersionsAsync(ct)).Select(code => new PanelPackageDetails(code)).ToList());
}
