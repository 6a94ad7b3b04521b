// Stands in for the host program's SDK, which can't be had: what the host hands a plug-in with each job.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Provisioning;

public sealed record PanelService(int ServiceId, string? ProvisioningRef);

public sealed record PanelClient(string? ClientReference);

public sealed record PanelPackage(string Name);

/// <summary>A job on one existing account: the server it stands on and the service it belongs to.</summary>
public record PanelAccountContext(PanelServerConnection Server, PanelService Service);

public sealed record PanelSuspendContext(PanelServerConnection Server, PanelService Service)
    : PanelAccountContext(Server, Service);

public sealed record PanelTerminateContext(PanelServerConnection Server, PanelService Service)
    : PanelAccountContext(Server, Service);

public sealed record PanelSsoContext(PanelServerConnection Server, PanelService Service)
    : PanelAccountContext(Server, Service);

public sealed record PanelChangePackageContext(PanelServerConnection Server, PanelService Service, PanelPackage Package)
    : PanelAccountContext(Server, Service);

public sealed record PanelChangePasswordContext(PanelServerConnection Server, PanelService Service, string NewPassword)
    : PanelAccountContext(Server, Service);

public sealed record PanelCreateAccountContext(
    PanelServerConnection Server,
    PanelService Service,
    PanelClient Client,
    PanelAccountLevel Level,
    string Username,
    string Password,
    string DomainName,
    PanelPackage Package)
    : PanelAccountContext(Server, Service);

public sealed record PanelTestConnectionContext(PanelServerConnection Server);

public sealed record PanelAccountNamesContext(string? Username, string? DomainName);

public sealed record PanelListAccountsContext(PanelServerConnection Server, PanelAccountLevel Level);

public sealed record PanelListPackagesContext(PanelServerConnection Server);
