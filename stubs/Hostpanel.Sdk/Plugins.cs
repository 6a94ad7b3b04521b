// Stands in for the host program's SDK, which can't be had: the jobs the host calls a provisioning plug-in for.
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Results;

namespace Hostpanel.Sdk.Plugins.Provisioning;

public interface IProvisioningPanelPlugin
{
    Task<PanelCreateResult> CreateAccountAsync(PanelCreateAccountContext context, CancellationToken ct);

    Task<PanelActionResult> SuspendAccountAsync(PanelSuspendContext context, CancellationToken ct);

    Task<PanelActionResult> UnsuspendAccountAsync(PanelAccountContext context, CancellationToken ct);

    Task<PanelActionResult> TerminateAccountAsync(PanelTerminateContext context, CancellationToken ct);

    Task<PanelActionResult> ChangePackageAsync(PanelChangePackageContext context, CancellationToken ct);

    Task<PanelActionResult> ChangePasswordAsync(PanelChangePasswordContext context, CancellationToken ct);

    Task<PanelSsoResult> CreateSsoLinkAsync(PanelSsoContext context, CancellationToken ct);

    Task<PanelUsageResult> GetUsageAsync(PanelAccountContext context, CancellationToken ct);

    Task<PanelConnectionTestResult> TestConnectionAsync(PanelTestConnectionContext context, CancellationToken ct);

    Task<PanelAccountListResult> ListAccountsAsync(PanelListAccountsContext context, CancellationToken ct);
}

public interface IProvisioningPanelPackagesPlugin
{
    Task<ValueResult<IReadOnlyList<PanelPackageDetails>, PanelRefusalReason>> ListPackagesAsync(
        PanelListPackagesContext context, CancellationToken ct);
}

public interface IProvisioningPanelAccountRulesPlugin
{
    Task<PanelAccountNamesCheck> CheckAccountNamesAsync(PanelAccountNamesContext context, CancellationToken ct);
}
