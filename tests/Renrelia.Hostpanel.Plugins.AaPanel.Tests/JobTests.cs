/*
 * Drives each job through the provider that PanelTable builds. Each panel request is answered from
 * a table of canned bodies keyed by table or action name, and every request is recorded in Calls.
 * Most tests check the result and the last call, whose text starts with the action name and holds
 * the form fields as name=value pairs.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Tests;

/// <summary>One short test a job, each through the provider as the host builds it.</summary>
public sealed class JobTests
{
    /// <summary>
    /// Answers for an account that already exists. The tests below expect the site table to hold
    /// site 5 named shop.test, the FTP table to hold user 9, and every action to be accepted.
    /// </summary>
    private static readonly Dictionary<string, string> Account = new()
    {
        ["sites"] = PanelTable.Site,
        ["ftps"] = PanelTable.FtpUser,
        ["SiteStart"] = PanelTable.Ok,
        ["SiteStop"] = PanelTable.Ok,
        ["DeleteSite"] = PanelTable.Ok,
        ["SetPHPVersion"] = PanelTable.Ok,
        ["SetUserPassword"] = PanelTable.Ok,
    };

    [Fact]
    public async Task CreateAddsTheSiteWithItsFtpUser()
    {
        // Empty site and FTP tables give no clash, and the package code 82 is one of the versions
        // GetPHPVersion lists.
        var panel = new PanelTable(new()
        {
            ["sites"] = """{"data": []}""",
            ["ftps"] = """{"data": []}""",
            ["GetPHPVersion"] = """[{"version": "74"}, {"version": "82"}]""",
            ["AddSite"] = """{"siteStatus": true, "siteId": 5, "ftpStatus": true}""",
        });

        var result = await panel.Provider().CreateAccountAsync(
            new PanelCreateAccountContext(
                PanelTable.Server, new PanelService(3, null), new PanelClient("client-7"), PanelAccountLevel.Standard,
                "shopuser", "Secret123", "Shop.Test", new PanelPackage("82")),
            default);

        Assert.Equal(PanelCreateResult.Created("shopuser@shop.test"), result);
        Assert.Contains(panel.Calls, call => call.StartsWith("AddSite")
            && call.Contains("version=82") && call.Contains("ps=client-7") && call.Contains("ftp_username=shopuser"));
    }

    [Theory]
    [InlineData(true, "SiteStop")]
    [InlineData(false, "SiteStart")]
    public async Task SuspendStopsAndUnsuspendStartsTheSite(bool suspend, string action)
    {
        var panel = new PanelTable(Account);
        var provider = panel.Provider();

        var result = suspend
            ? await provider.SuspendAccountAsync(new PanelSuspendContext(PanelTable.Server, PanelTable.Service), default)
            : await provider.UnsuspendAccountAsync(new PanelAccountContext(PanelTable.Server, PanelTable.Service), default);

        Assert.Equal(PanelActionResult.Done(), result);
        // Calls[^1] is the last request: the start or stop that follows the lookups which found
        // site 5.
        Assert.StartsWith(action, panel.Calls[^1]);
        Assert.Contains("id=5", panel.Calls[^1]);
    }

    [Fact]
    public async Task TerminateDeletesTheSiteAndItsFtpUsers()
    {
        var panel = new PanelTable(Account);

        var result = await panel.Provider().TerminateAccountAsync(
            new PanelTerminateContext(PanelTable.Server, PanelTable.Service), default);

        Assert.Equal(PanelActionResult.Done(), result);
        Assert.StartsWith("DeleteSite", panel.Calls[^1]);
        Assert.Contains("id=5", panel.Calls[^1]);
        // ftp=1 asks the panel to delete the site's FTP users along with it, as the stub server
        // does.
        Assert.Contains("ftp=1", panel.Calls[^1]);
    }

    [Fact]
    public async Task ChangePackageSetsThePhpVersion()
    {
        var panel = new PanelTable(Account);

        var result = await panel.Provider().ChangePackageAsync(
            new PanelChangePackageContext(PanelTable.Server, PanelTable.Service, new PanelPackage("74")), default);

        Assert.Equal(PanelActionResult.Done(), result);
        Assert.StartsWith("SetPHPVersion", panel.Calls[^1]);
        // The site is named by its lower-case domain, not by its id.
        Assert.Contains("siteName=shop.test&version=74", panel.Calls[^1]);
    }

    [Fact]
    public async Task ChangePasswordSetsTheFtpPassword()
    {
        var panel = new PanelTable(Account);

        var result = await panel.Provider().ChangePasswordAsync(
            new PanelChangePasswordContext(PanelTable.Server, PanelTable.Service, "NewPass99"), default);

        Assert.Equal(PanelActionResult.Done(), result);
        Assert.StartsWith("SetUserPassword", panel.Calls[^1]);
        // The FTP user's own id, 9, names the user, not the site's id 5.
        Assert.Contains("id=9", panel.Calls[^1]);
        Assert.Contains("new_password=NewPass99", panel.Calls[^1]);
    }

    [Fact]
    public async Task TestConnectionReadsTheVersion()
    {
        var panel = new PanelTable(new() { ["GetSystemTotal"] = """{"version": "7.0.3"}""" });

        var result = await panel.Provider().TestConnectionAsync(new PanelTestConnectionContext(PanelTable.Server), default);

        Assert.Equal(PanelConnectionTestResult.Connected("7.0.3"), result);
    }

    [Fact]
    public async Task CheckNamesAppliesTheCreationRules()
    {
        var provider = new PanelTable([]).Provider();

        // No answers are set, so the name check has to be settled without any request. shop_user
        // and shop.test pass; ab and shop.t1 both fail.
        Assert.Equal(
            new PanelAccountNamesCheck(true, true),
            await provider.CheckAccountNamesAsync(new PanelAccountNamesContext("shop_user", "shop.test"), default));
        Assert.Equal(
            new PanelAccountNamesCheck(false, false),
            await provider.CheckAccountNamesAsync(new PanelAccountNamesContext("ab", "shop.t1"), default));
    }

    [Fact]
    public async Task ListAccountsPairsEachFtpUserWithItsSite()
    {
        var panel = new PanelTable(new()
        {
            ["sites"] = """{"data": [{"id": 5, "name": "Shop.Test", "status": 0, "php_version": "8.2"}, {"id": 6, "name": "blog.test", "status": "1"}]}""",
            ["ftps"] = """{"data": [{"id": 9, "pid": 5, "name": "shopuser"}, {"id": 10, "pid": 7, "name": "orphan"}]}""",
        });

        var result = await panel.Provider().ListAccountsAsync(
            new PanelListAccountsContext(PanelTable.Server, PanelAccountLevel.Standard), default);

        // Site 5 has status 0, so it is suspended, and its php_version 8.2 becomes package 82.
        // Site 6 has no FTP user, and user 10 points at site 7, which is not listed, so neither
        // gives an account. Status is read both as the number 0 and as the string "1".
        Assert.Equal(
            [new PanelAccount("shopuser@shop.test", "shopuser", "shop.test", "82", Suspended: true)],
            result.Accounts!);
    }

    [Fact]
    public async Task ListPackagesGivesEachPhpVersionOnce()
    {
        var panel = new PanelTable(new()
        {
            ["GetPHPVersion"] = """[{"version": "00"}, {"version": "82"}, {"version": "82"}, {"version": "8.x"}, "74"]""",
        });

        var result = await panel.Provider().ListPackagesAsync(new PanelListPackagesContext(PanelTable.Server), default);

        // The duplicate 82 is kept once, 8.x and the bare string "74" are dropped, and the panel's
        // order is kept.
        Assert.Equal([new PanelPackageDetails("00"), new PanelPackageDetails("82")], result.Value!);
    }
}
