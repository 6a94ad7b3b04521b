// Stands in for the host program's SDK, which can't be had: what a plug-in answers each job with. Each result
// is a record whose Kind names its outcome, so printing one shows the outcome and its values.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Provisioning;

public sealed record PanelCreateResult(
    string Kind, string? ProvisioningRef = null, string? Domain = null, PanelRefusalReason? Reason = null)
{
    public static PanelCreateResult Created(string provisioningRef) => new(nameof(Created), provisioningRef);

    public static PanelCreateResult AlreadyExists(string provisioningRef, string domain) =>
        new(nameof(AlreadyExists), provisioningRef, domain);

    public static PanelCreateResult Refused(PanelRefusalReason reason) => new(nameof(Refused), Reason: reason);
}

public sealed record PanelActionResult(string Kind, PanelRefusalReason? Reason = null)
{
    public static PanelActionResult Done() => new(nameof(Done));

    public static PanelActionResult AlreadyDone() => new(nameof(AlreadyDone));

    public static PanelActionResult NotFound() => new(nameof(NotFound));

    public static PanelActionResult Refused(PanelRefusalReason reason) => new(nameof(Refused), reason);
}

public sealed record PanelSsoResult(string Kind)
{
    public static PanelSsoResult NotSupported() => new(nameof(NotSupported));
}

public sealed record PanelUsageResult(string Kind)
{
    public static PanelUsageResult NotSupported() => new(nameof(NotSupported));
}

public sealed record PanelConnectionTestResult(
    string Kind, string? Version = null, PanelConnectionOutcome? Outcome = null)
{
    public static PanelConnectionTestResult Connected(string version) => new(nameof(Connected), version);

    public static PanelConnectionTestResult Failed(PanelConnectionOutcome outcome) =>
        new(nameof(Failed), Outcome: outcome);
}

public sealed record PanelAccountListResult(
    string Kind, IReadOnlyList<PanelAccount>? Accounts = null, PanelRefusalReason? Reason = null)
{
    public static PanelAccountListResult Page(IReadOnlyList<PanelAccount> accounts) => new(nameof(Page), accounts);

    public static PanelAccountListResult Refused(PanelRefusalReason reason) => new(nameof(Refused), Reason: reason);
}

public sealed record PanelAccountNamesCheck(bool UsernameValid, bool DomainValid);

public sealed record PanelAccount(string ProvisioningRef, string Username, string Domain, string Package, bool Suspended);

public sealed record PanelPackageDetails(string Name);
