/*
 * Maps the host panel's provisioning calls onto aaPanel operations. Each public method first makes
 * the checks that need no request, such as parsing the service's reference, password rules or the
 * creation input rules. It then builds a new client for the target server through ApiFor and hands
 * it to one of the operation objects made once in the constructor. Those operation objects are
 * shared by all calls and learn the server only through the client passed to them. When the
 * server's address yields no endpoint, the client is null and the call is refused as
 * RequestRejected, except the connection test, which reports InvalidHostname.
 */
using Hostpanel.Sdk.Base;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Http;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.AaPanel.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.AaPanel.Application.Operations;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain;
using Renrelia.Hostpanel.Plugins.AaPanel.Infrastructure;
using Renrelia.Hostpanel.Plugins.AaPanel.Infrastructure.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Application;

/// <summary>
/// aaPanel as a panel plugin: an account is a website and its FTP account, its plan the site's PHP
/// version. The alias level is neither created nor listed, and single sign-on and usage are not
/// supported. Every call uses a client built for the server it goes to.
/// </summary>
public sealed class AaPanelProvisioningProvider
    : ProvisioningProviderBase,
      IProvisioningPanelPlugin,
      IProvisioningPanelPackagesPlugin,
      IProvisioningPanelAccountRulesPlugin
{
    /// <summary>
    /// Passed to the base constructor as this plugin's id.
    /// </summary>
    public const string PluginId = "aapanel";

    /// <summary>
    /// Asked for an HTTP client per server on every call; nothing from it is kept between calls.
    /// </summary>
    private readonly IPanelTransport _transport;
    /// <summary>
    /// Given to both the PluginHttp helper and the client built in ApiFor, so every request of a
    /// call reads time from this one source.
    /// </summary>
    private readonly TimeProvider _timeProvider;

    /// <summary>
    /// Each operation below is created once and reused for every call and every server.
    /// </summary>
    private readonly AaPanelAccountCreation _creation;
    private readonly AaPanelAccountTermination _termination;
    private readonly AaPanelPackageChange _packageChange;
    private readonly AaPanelPasswordChange _passwordChange;
    private readonly AaPanelSiteSuspension _suspension;
    private readonly AaPanelConnectionTest _connectionTest;
    private readonly AaPanelPackageListing _packageListing;
    private readonly AaPanelAccountListing _accountListing;

    /// <summary>
    /// The public constructor runs on the system clock.
    /// </summary>
    public AaPanelProvisioningProvider(
        IConfiguration configuration,
        ILogger<AaPanelProvisioningProvider> logger,
        IPanelTransport transport)
        : this(configuration, logger, transport, TimeProvider.System)
    {
    }

    /// <summary>
    /// Takes any TimeProvider; all other setup is shared with the public constructor.
    /// </summary>
    internal AaPanelProvisioningProvider(
        IConfiguration configuration,
        ILogger<AaPanelProvisioningProvider> logger,
        IPanelTransport transport,
        TimeProvider timeProvider)
        : base(PluginId, configuration, logger)
    {
        _transport = transport;
        _timeProvider = timeProvider;

        _creation = new AaPanelAccountCreation(logger);
        _termination = new AaPanelAccountTermination(logger);
        _packageChange = new AaPanelPackageChange();
        _passwordChange = new AaPanelPasswordChange();
        _suspension = new AaPanelSiteSuspension();
        _connectionTest = new AaPanelConnectionTest(logger);
        _packageListing = new AaPanelPackageListing();
        _accountListing = new AaPanelAccountListing();
    }

    public async Task<PanelCreateResult> CreateAccountAsync(
        PanelCreateAccountContext context, CancellationToken ct)
    {
        // Content refusals are found before any client is built, so an invalid request never
        // reaches the server, and the reason is logged with the service id.
        if (AaPanelAccountCreation.InputRefusal(context) is { } refusal)
        {
            Logger.LogWarning(
                "aaPanel create for service {ServiceId} was refused before any request ({Reason}).",
                context.Service.ServiceId, refusal);
            return PanelCreateResult.Refused(refusal);
        }

        // The using declaration disposes the client only when the method returns, which is after
        // the awaited operation has finished with it.
        using var api = ApiFor(context.Server);
        return api is null
            ? PanelCreateResult.Refused(PanelRefusalReason.RequestRejected)
            : await _creation.RunAsync(api, context, ct);
    }

    public Task<PanelActionResult> SuspendAccountAsync(
        PanelSuspendContext context, CancellationToken ct) =>
        SetSuspendedAsync(context.Server, context.Service, suspended: true, ct);

    public Task<PanelActionResult> UnsuspendAccountAsync(
        PanelAccountContext context, CancellationToken ct) =>
        SetSuspendedAsync(context.Server, context.Service, suspended: false, ct);

    public async Task<PanelActionResult> TerminateAccountAsync(
        PanelTerminateContext context, CancellationToken ct)
    {
        // A service with no parseable reference is reported as already terminated, since there is
        // nothing to remove; the other account operations report the same case as NotFound.
        var reference = AaPanelAccountReader.ReferenceOf(context.Service);
        if (reference is null)
        {
            // No client is built on this path, so an unusable server address does not change the
            // outcome.
            return PanelActionResult.AlreadyDone();
        }

        using var api = ApiFor(context.Server);
        return api is null
            ? PanelActionResult.Refused(PanelRefusalReason.RequestRejected)
            : await _termination.RunAsync(api, reference, context.Service, ct);
    }

    public async Task<PanelActionResult> ChangePackageAsync(
        PanelChangePackageContext context, CancellationToken ct)
    {
        var reference = AaPanelAccountReader.ReferenceOf(context.Service);
        if (reference is null)
        {
            return PanelActionResult.NotFound();
        }

        // The client is built before the package name is checked because the unknown-package path
        // also reads the account to choose between NotFound and a refusal.
        using var api = ApiFor(context.Server);
        if (api is null)
        {
            return PanelActionResult.Refused(PanelRefusalReason.RequestRejected);
        }

        // Example: a package named as a PHP version code goes to the package change; any other
        // name, such as a plan title, goes to UnknownPackageAsync.
        return AaPanelPhpVersions.IsCode(context.Package.Name)
            ? await _packageChange.RunAsync(api, reference, context.Package.Name, ct)
            : await UnknownPackageAsync(api, reference, ct);
    }

    /// <summary>
    /// A password outside aaPanel's rules is refused without a request.
    /// </summary>
    public async Task<PanelActionResult> ChangePasswordAsync(
        PanelChangePasswordContext context, CancellationToken ct)
    {
        // The reference is checked before the password, so a service with no reference reports
        // NotFound even when the password would also be refused.
        var reference = AaPanelAccountReader.ReferenceOf(context.Service);
        if (reference is null)
        {
            return PanelActionResult.NotFound();
        }

        if (!AaPanelPasswords.IsAccepted(context.NewPassword))
        {
            return PanelActionResult.Refused(PanelRefusalReason.PasswordRejected);
        }

        using var api = ApiFor(context.Server);
        return api is null
            ? PanelActionResult.Refused(PanelRefusalReason.RequestRejected)
            : await _passwordChange.RunAsync(api, reference, context.NewPassword, ct);
    }

    /// <summary>
    /// Returns NotSupported at once without reading the context or building a client.
    /// </summary>
    public Task<PanelSsoResult> CreateSsoLinkAsync(PanelSsoContext context, CancellationToken ct) =>
        Task.FromResult(PanelSsoResult.NotSupported());

    /// <summary>A site's usage is not reported.</summary>
    public Task<PanelUsageResult> GetUsageAsync(PanelAccountContext context, CancellationToken ct) =>
        Task.FromResult(PanelUsageResult.NotSupported());

    public async Task<PanelConnectionTestResult> TestConnectionAsync(
        PanelTestConnectionContext context, CancellationToken ct)
    {
        // A blank access hash is reported as misconfigured before the address is looked at; only a
        // present hash with an address that yields no endpoint reaches the InvalidHostname result.
        if (string.IsNullOrWhiteSpace(context.Server.AccessHash))
        {
            return PanelConnectionTestResult.Failed(PanelConnectionOutcome.Misconfigured);
        }

        using var api = ApiFor(context.Server);
        return api is null
            ? PanelConnectionTestResult.Failed(PanelConnectionOutcome.InvalidHostname)
            : await _connectionTest.RunAsync(api, context.Server.ServerId, ct);
    }

    /// <summary>
    /// Checks the form's suggested username and domain against the rules creation applies, without a
    /// request; a name that is not given passes.
    /// </summary>
    public Task<PanelAccountNamesCheck> CheckAccountNamesAsync(
        PanelAccountNamesContext context, CancellationToken ct) =>
        Task.FromResult(new PanelAccountNamesCheck(
            context.Username is null || AaPanelUsernames.IsValid(context.Username),
            context.DomainName is null || AaPanelDomains.IsValid(context.DomainName)));

    /// <summary>
    /// The alias level lists nothing; every other listing is read from the panel
    /// (see <see cref="AaPanelAccountListing"/>).
    /// </summary>
    public async Task<PanelAccountListResult> ListAccountsAsync(
        PanelListAccountsContext context, CancellationToken ct)
    {
        // Answered with an empty page before any client is built, so an alias listing succeeds
        // even for a server whose address is unusable.
        if (context.Level == PanelAccountLevel.Alias)
        {
            return PanelAccountListResult.Page(Array.Empty<PanelAccount>());
        }

        using var api = ApiFor(context.Server);
        return api is null
            ? PanelAccountListResult.Refused(PanelRefusalReason.RequestRejected)
            : await _accountListing.RunAsync(api, ct);
    }

    /// <summary>
    /// Unlike the account operations there is no reference to parse, so the only refusal raised
    /// here is an unusable server address.
    /// </summary>
    public async Task<ValueResult<IReadOnlyList<PanelPackageDetails>, PanelRefusalReason>> ListPackagesAsync(
        PanelListPackagesContext context, CancellationToken ct)
    {
        using var api = ApiFor(context.Server);
        return api is null
            ? ValueResult<IReadOnlyList<PanelPackageDetails>, PanelRefusalReason>
                .Refused(PanelRefusalReason.RequestRejected)
            : await _packageListing.RunAsync(api, ct);
    }

    /// <summary>
    /// A plan that is not a PHP version is refused when the account exists and reported missing when
    /// it does not; there is no outcome that calls that a success.
    /// </summary>
    private static async Task<PanelActionResult> UnknownPackageAsync(
        IAaPanelApi api, AaPanelAccountRef reference, CancellationToken ct) =>
        await AaPanelAccountReader.FindAsync(api, reference, ct) is null
            ? PanelActionResult.NotFound()
            : PanelActionResult.Refused(PanelRefusalReason.PackageRejected);

    /// <summary>
    /// The panel's client for this server, or <c>null</c> when its address is unusable.
    /// </summary>
    private AaPanelApiClient? ApiFor(PanelServerConnection server)
    {
        // TryCreate returns null when the server's address cannot be turned into an endpoint; the
        // caller maps that null to its own refusal.
        var endpoint = AaPanelEndpoint.TryCreate(server);
        return endpoint is null
            ? null
            : new AaPanelApiClient(
                _transport.CreateClient(server), endpoint, new PluginHttp(_timeProvider), _timeProvider, Logger);
    }

    /// <summary>
    /// Shared by suspend and unsuspend; only the suspended flag passed to the operation differs.
    /// </summary>
    private async Task<PanelActionResult> SetSuspendedAsync(
        PanelServerConnection server, PanelService service, bool suspended, CancellationToken ct)
    {
        // Unlike termination, a missing reference here is reported as NotFound.
        var reference = AaPanelAccountReader.ReferenceOf(service);
        if (reference is null)
        {
            return PanelActionResult.NotFound();
        }

        using var api = ApiFor(server);
        return api is null
            ? PanelActionResult.Refused(PanelRefusalReason.RequestRejected)
            : await _suspension.RunAsync(api, reference, suspended, ct);
    }
}
