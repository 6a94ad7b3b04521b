/*
 * Pins down the rules the jobs rest on: which reason each refusal sentence maps to, how each kind
 * of bad answer fails a connection test, and which create inputs and references are refused
 * without any request. Each case builds its own PanelTable, so calls and answers never carry over
 * between cases.
 */
using System.Net;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain.Enums;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain.Exceptions;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Tests;

/// <summary>The rules the jobs rest on: how answers are read, and what is refused before any request.</summary>
public sealed class RuleTests
{
    /// <summary>
    /// Matching ignores case and surrounding spaces. " user [shopuser] EXISTS! " is read as the
    /// "User [name] exists!" sentence that the stub server sends for a taken FTP name.
    /// </summary>
    [Theory]
    [InlineData("Requested PHP version does NOT exist!", PanelRefusalReason.UnsupportedPhpVersion)]
    [InlineData(" user [shopuser] EXISTS! ", PanelRefusalReason.InvalidUsername)]
    [InlineData("Please do not set the website root directory to the system main directory /etc", PanelRefusalReason.CommandFailed)]
    public async Task RefusalSentencesAreClassified(string sentence, PanelRefusalReason reason)
    {
        var result = await ChangePackageAsync($$"""{"status": false, "msg": "{{sentence}}"}""");

        Assert.Equal(PanelActionResult.Refused(reason), result);
    }

    [Fact]
    public async Task AnUnknownRefusalIsAFailureNotAReason()
    {
        // A sentence the plug-in does not know throws instead of giving a Refused result, so the
        // host sees a failure, not a reason.
        var failure = await Assert.ThrowsAsync<AaPanelApiException>(
            () => ChangePackageAsync("""{"status": false, "msg": "Something else"}"""));

        Assert.Equal(AaPanelFailureKind.UnrecognisedRefusal, failure.Kind);
    }

    [Fact]
    public async Task ASiteAlreadyGoneCountsAsTerminated()
    {
        var panel = new PanelTable(new()
        {
            ["sites"] = PanelTable.Site,
            ["ftps"] = PanelTable.FtpUser,
            ["DeleteSite"] = """{"status": false, "msg": "Specified site does NOT exist"}""",
        });

        var result = await panel.Provider().TerminateAccountAsync(
            new PanelTerminateContext(PanelTable.Server, PanelTable.Service), default);

        // The result is Done, not AlreadyDone, because the site lookup did find the account.
        // AlreadyDone comes only from a reference that names no account, as the last case shows.
        Assert.Equal(PanelActionResult.Done(), result);
    }

    /// <summary>
    /// Each row is one answer to GetSystemTotal: HTML, a reply without a version, a redirect, a
    /// version sent with a 500, and the two access refusals. The 500 fails even though its body
    /// holds a valid version.
    /// </summary>
    [Theory]
    [InlineData("<html>not json</html>", HttpStatusCode.OK, PanelConnectionOutcome.UnexpectedResponse)]
    [InlineData("""{"status": true}""", HttpStatusCode.OK, PanelConnectionOutcome.UnexpectedResponse)]
    [InlineData("", HttpStatusCode.Found, PanelConnectionOutcome.Misconfigured)]
    [InlineData("""{"version": "7.0.3"}""", HttpStatusCode.InternalServerError, PanelConnectionOutcome.UnexpectedResponse)]
    [InlineData("""{"status": false, "msg": "Secret key verification failed"}""", HttpStatusCode.OK, PanelConnectionOutcome.AccessDenied)]
    [InlineData("""{"status": false, "msg": "IP validation failed, your IP is 10.0.0.9"}""", HttpStatusCode.OK, PanelConnectionOutcome.AccessDenied)]
    public async Task AnAnswerThatIsNoVersionFailsTheConnectionTest(
        string answer, HttpStatusCode status, PanelConnectionOutcome outcome)
    {
        var panel = new PanelTable(new() { ["GetSystemTotal"] = answer }, status);

        var result = await panel.Provider().TestConnectionAsync(new PanelTestConnectionContext(PanelTable.Server), default);

        Assert.Equal(PanelConnectionTestResult.Failed(outcome), result);
    }

    [Fact]
    public async Task APageWithARowWithoutAnIdIsMalformed()
    {
        // A row without an id makes the whole listing fail with MalformedAnswer; the row is not
        // skipped.
        var panel = new PanelTable(new() { ["sites"] = """{"data": [{"name": "shop.test"}]}""", ["ftps"] = """{"data": []}""" });

        var failure = await Assert.ThrowsAsync<AaPanelApiException>(() => panel.Provider().ListAccountsAsync(
            new PanelListAccountsContext(PanelTable.Server, PanelAccountLevel.Standard), default));

        Assert.Equal(AaPanelFailureKind.MalformedAnswer, failure.Kind);
    }

    /// <summary>
    /// Each row breaks one input of an otherwise valid set: the alias level, a hyphen in the
    /// username, $ in the password, a leading hyphen in the domain, a dotted PHP version, or a
    /// space in the client reference. A bad level or a bad client reference gets the general
    /// RequestRejected.
    /// </summary>
    [Theory]
    [InlineData(PanelAccountLevel.Alias, "shopuser", "Secret123", "shop.test", "82", "client-7", PanelRefusalReason.RequestRejected)]
    [InlineData(PanelAccountLevel.Standard, "shop-user", "Secret123", "shop.test", "82", "client-7", PanelRefusalReason.UsernameRejected)]
    [InlineData(PanelAccountLevel.Standard, "shopuser", "Secret$123", "shop.test", "82", "client-7", PanelRefusalReason.PasswordRejected)]
    [InlineData(PanelAccountLevel.Standard, "shopuser", "Secret123", "-shop.test", "82", "client-7", PanelRefusalReason.DomainRejected)]
    [InlineData(PanelAccountLevel.Standard, "shopuser", "Secret123", "shop.test", "8.2", "client-7", PanelRefusalReason.PackageRejected)]
    [InlineData(PanelAccountLevel.Standard, "shopuser", "Secret123", "shop.test", "82", "client 7", PanelRefusalReason.RequestRejected)]
    public async Task CreateRefusesBadInputBeforeAnyRequest(
        PanelAccountLevel level, string username, string password, string domain, string php, string client,
        PanelRefusalReason reason)
    {
        var panel = new PanelTable([]);

        var result = await panel.Provider().CreateAccountAsync(
            new PanelCreateAccountContext(
                PanelTable.Server, new PanelService(3, null), new PanelClient(client), level,
                username, password, domain, new PanelPackage(php)),
            default);

        Assert.Equal(PanelCreateResult.Refused(reason), result);
        // An empty Calls list shows the input was refused before the panel was asked anything.
        Assert.Empty(panel.Calls);
    }

    [Fact]
    public async Task AReferenceThatDoesNotParseNamesNoAccount()
    {
        var panel = new PanelTable([]);
        var provider = panel.Provider();
        // The two @ signs keep this reference from parsing, so it names no account. Suspend
        // answers NotFound and terminate answers AlreadyDone, neither making a request.
        var service = new PanelService(3, "shopuser@shop@test");

        Assert.Equal(
            PanelActionResult.NotFound(),
            await provider.SuspendAccountAsync(new PanelSuspendContext(PanelTable.Server, service), default));
        Assert.Equal(
            PanelActionResult.AlreadyDone(),
            await provider.TerminateAccountAsync(new PanelTerminateContext(PanelTable.Server, service), default));
        Assert.Empty(panel.Calls);
    }

    /// <summary>
    /// The site and FTP answers let the account be found, so the given body reaches the plug-in as
    /// the answer to SetPHPVersion itself.
    /// </summary>
    private static Task<PanelActionResult> ChangePackageAsync(string answer) =>
        new PanelTable(new()
            {
                ["sites"] = PanelTable.Site,
                ["ftps"] = PanelTable.FtpUser,
                ["SetPHPVersion"] = answer,
            })
            .Provider()
            .ChangePackageAsync(
                new PanelChangePackageContext(PanelTable.Server, PanelTable.Service, new PanelPackage("74")), default);
}
