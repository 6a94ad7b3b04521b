// The host's part, and no more: builds the provider as a host would and runs the one job named on the
// command line against the panel that Panel__Host, Panel__Port and Panel__Key point at.
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Http;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Renrelia.Hostpanel.Plugins.AaPanel.Application;

// Printed on standard error with exit code 2 when the arguments match no job, for instance a wrong
// word count. <ref> is the provisioning reference that an earlier create printed.
const string Usage = """
    usage: AaPanelHost create <username> <domain> <php> <password> <client-reference>
                     | suspend|unsuspend|terminate|sso|usage <ref>
                     | change-package <ref> <php> | change-password <ref> <password>
                     | test | check-names <username> <domain> | list-accounts [alias] | list-packages
    """;

// Only environment variables are read: the double underscore in Panel__Host maps to the colon in
// the key Panel:Host used below.
var configuration = new ConfigurationBuilder().AddEnvironmentVariables().Build();
// A threshold of Trace sends every log line to standard error, so standard output carries only the
// job's result.
using var loggers = LoggerFactory.Create(logging =>
    logging.AddConsole(options => options.LogToStandardErrorThreshold = LogLevel.Trace));

// A missing host becomes an empty string and the key stays null. The port stays null when
// Panel__Port is unset or not an integer, such as "8888x".
var server = new PanelServerConnection(
    1,
    configuration["Panel:Host"] ?? string.Empty,
    int.TryParse(configuration["Panel:Port"], out var port) ? port : null,
    false,
    configuration["Panel:Key"]);

var provider = new AaPanelProvisioningProvider(
    configuration, loggers.CreateLogger<AaPanelProvisioningProvider>(), new NoRedirectTransport());
var ct = CancellationToken.None;

object? result;
try
{
    // Any exception a job lets out ends the run with its message and exit code 1. One example is
    // the AaPanelApiException that RuleTests expects for a refusal sentence the plug-in cannot
    // classify. A refusal the plug-in does classify comes back as a result and exits 0.
    result = await RunAsync(args);
}
catch (Exception e)
{
    Console.Error.WriteLine($"The job failed: {e.Message}");
    return 1;
}

// null is RunAsync's answer for arguments no job matches. Lists print one item per line, and every
// other result prints through its ToString.
switch (result)
{
    case null:
        Console.Error.WriteLine(Usage);
        return 2;
    // A refused listing has null Accounts, so it fails the { } pattern and falls to the default
    // case, which prints the refusal itself; a package result with no Value does the same.
    case PanelAccountListResult { Accounts: { } accounts }:
        accounts.ToList().ForEach(Console.WriteLine);
        break;
    case ValueResult<IReadOnlyList<PanelPackageDetails>, PanelRefusalReason> { Value: { } packages }:
        packages.ToList().ForEach(Console.WriteLine);
        break;
    default:
        Console.WriteLine(result);
        break;
}

return 0;

// Every service gets id 1. Create passes an empty reference because the account does not exist
// yet.
PanelService Service(string reference) => new(1, reference);

// List patterns match whole argument arrays, so one extra or missing word gives null.
// list-accounts takes only the literal word alias as a second argument, which selects the alias
// level.
async Task<object?> RunAsync(string[] command) => command switch
{
    ["create", var username, var domain, var php, var password, var client] =>
        await provider.CreateAccountAsync(
            new PanelCreateAccountContext(
                server, Service(string.Empty), new PanelClient(client), PanelAccountLevel.Standard,
                username, password, domain, new PanelPackage(php)),
            ct),
    ["suspend", var reference] =>
        await provider.SuspendAccountAsync(new PanelSuspendContext(server, Service(reference)), ct),
    ["unsuspend", var reference] =>
        await provider.UnsuspendAccountAsync(new PanelAccountContext(server, Service(reference)), ct),
    ["terminate", var reference] =>
        await provider.TerminateAccountAsync(new PanelTerminateContext(server, Service(reference)), ct),
    ["change-package", var reference, var php] =>
        await provider.ChangePackageAsync(
            new PanelChangePackageContext(server, Service(reference), new PanelPackage(php)), ct),
    ["change-password", var reference, var password] =>
        await provider.ChangePasswordAsync(new PanelChangePasswordContext(server, Service(reference), password), ct),
    ["sso", var reference] =>
        await provider.CreateSsoLinkAsync(new PanelSsoContext(server, Service(reference)), ct),
    ["usage", var reference] =>
        await provider.GetUsageAsync(new PanelAccountContext(server, Service(reference)), ct),
    ["test"] =>
        await provider.TestConnectionAsync(new PanelTestConnectionContext(server), ct),
    ["check-names", var username, var domain] =>
        await provider.CheckAccountNamesAsync(new PanelAccountNamesContext(username, domain), ct),
    ["list-accounts"] or ["list-accounts", "alias"] =>
        await provider.ListAccountsAsync(
            new PanelListAccountsContext(server, command.Length > 1 ? PanelAccountLevel.Alias : PanelAccountLevel.Standard),
            ct),
    ["list-packages"] =>
        await provider.ListPackagesAsync(new PanelListPackagesContext(server), ct),
    _ => null,
};

/// <summary>The host's transport: a redirect is handed back as it is, never followed.</summary>
sealed class NoRedirectTransport : IPanelTransport
{
    /// <summary>
    /// A new client and handler is made on each call. With AllowAutoRedirect off, a 3xx answer
    /// reaches the plug-in itself, and RuleTests shows a 302 read as Misconfigured.
    /// </summary>
    public HttpClient CreateClient(PanelServerConnection server) =>
        new(new SocketsHttpHandler { AllowAutoRedirect = false });
}
