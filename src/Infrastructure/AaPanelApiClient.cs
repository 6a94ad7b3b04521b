/*
 * Carries out each aaPanel operation by building a route/action call with string arguments,
 * sending it through one owned AaPanelChannel and handing the reply to AaPanelReplyReader.
 * Listings walk the paged data/getData table until a short page arrives, and the Find methods then
 * pick the exact match. Commands share CommandAsync, which turns a true status into Accept and a
 * false one into a classified refusal. A reply with no status, or a refusal sentence that cannot
 * be classified, raises an exception instead of returning a result.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Http;
using Renrelia.Hostpanel.Plugins.AaPanel.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain.Enums;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.AaPanel.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.AaPanel.Infrastructure.Dtos;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Infrastructure;

/// <summary>The aaPanel API: each operation is one call sent through the channel.</summary>
internal sealed class AaPanelApiClient : IAaPanelApi, IDisposable
{
    /// <summary>
    /// A page with fewer rows than this ends a listing, so a table of exactly 200 rows takes three
    /// calls, and the last one returns no rows.
    /// </summary>
    private const int PageSize = 100;
    /// <summary>
    /// Caps a walk at 1000 pages of 100 rows each, which is 100,000 rows; past that ReadTableAsync
    /// throws instead of looping on.
    /// </summary>
    private const int MaximumPages = 1000;

    /// <summary>
    /// Built by the constructor and disposed in Dispose; every request in this class goes through
    /// it.
    /// </summary>
    private readonly AaPanelChannel _channel;
    /// <summary>
    /// Used here only to warn when a refusal is classified.
    /// </summary>
    private readonly ILogger _logger;

    public AaPanelApiClient(
        HttpClient http,
        AaPanelEndpoint endpoint,
        PluginHttp pluginHttp,
        TimeProvider timeProvider,
        ILogger logger)
    {
        _channel = new AaPanelChannel(http, endpoint, pluginHttp, timeProvider, logger);
        _logger = logger;
    }

    public void Dispose() => _channel.Dispose();

    /// <summary>
    /// The version comes from system/GetSystemTotal, sent with no arguments.
    /// </summary>
    public async Task<string> ReadVersionAsync(CancellationToken ct) =>
        AaPanelReplyReader.Version(await _channel.SendAsync(
            new AaPanelCall("system", "GetSystemTotal", []),
            ct));

    /// <summary>
    /// The search only narrows the rows the panel returns, so the rows are filtered again to the
    /// one whose name equals the domain, ignoring case; the result is null when none matches.
    /// </summary>
    public async Task<AaPanelSite?> FindSiteAsync(
        string domain,
        CancellationToken ct) =>
        (await ReadTableAsync(
                "sites",
                search: domain,
                AaPanelReplyReader.Sites,
                ct))
            .FirstOrDefault(site =>
                string.Equals(site.Name, domain, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Unlike FindSiteAsync, the username must match exactly, including case.
    /// </summary>
    public async Task<AaPanelFtpUser?> FindFtpUserAsync(
        string username,
        CancellationToken ct) =>
        (await ReadTableAsync(
                "ftps",
                search: username,
                AaPanelReplyReader.FtpUsers,
                ct))
            .FirstOrDefault(user =>
                string.Equals(user.Name, username, StringComparison.Ordinal));

    /// <summary>
    /// With no search, the whole table is read page by page.
    /// </summary>
    public Task<IReadOnlyList<AaPanelSite>> ListSitesAsync(CancellationToken ct) =>
        ReadTableAsync("sites", search: null, AaPanelReplyReader.Sites, ct);

    public Task<IReadOnlyList<AaPanelFtpUser>> ListFtpUsersAsync(CancellationToken ct) =>
        ReadTableAsync("ftps", search: null, AaPanelReplyReader.FtpUsers, ct);

    public async Task<IReadOnlyList<string>> ListPhpVersionsAsync(CancellationToken ct)
    {
        var call = new AaPanelCall("site", "GetPHPVersion", []);
        var reply = await _channel.SendAsync(call, ct);
        // The reader gets the call name so that it can report which call gave a bad answer.
        return AaPanelReplyReader.PhpVersions(call.Name, reply);
    }

    public async Task<AaPanelResult<AaPanelCreatedSite>> CreateSiteAsync(
        AaPanelNewSite site,
        CancellationToken ct)
    {
        // The webname field is itself a JSON object holding the domain, an empty domainlist and a
        // count of 0, sent as one string value.
        var json = JsonSerializer.Serialize(new Dictionary<string, object>
        {
            ["domain"] = site.Domain,
            ["domainlist"] = Array.Empty<string>(),
            ["count"] = 0
        });

        // Apart from the site's own values, the fields are fixed: PHP on port 80, ftp set to true
        // with the given credentials, sql set to false, and utf8.
        var call = new AaPanelCall(
            "site",
            "AddSite",
            [
                Pair("webname", json),
                Pair("path", site.Path),
                Pair("type_id", "0"),
                Pair("type", "PHP"),
                Pair("version", site.PhpVersion),
                Pair("port", "80"),
                Pair("ps", site.Note),
                Pair("ftp", "true"),
                Pair("ftp_username", site.FtpUsername),
                Pair("ftp_password", site.FtpPassword),
                Pair("sql", "false"),
                Pair("codeing", "utf8")
            ]);

        var reply = await _channel.SendAsync(call, ct);
        // A reply that reads as a created site is success; any other reply must be a refusal.
        if (AaPanelReplyReader.CreatedSite(call.Name, reply) is { } created)
        {
            return AaPanelResult<AaPanelCreatedSite>.Ok(created);
        }

        // Refusal throws unless the reply is a plain false status.
        return AaPanelResult<AaPanelCreatedSite>.Refuse(Refusal(call, reply));
    }

    public Task<AaPanelResult> AddFtpUserAsync(
        AaPanelSite site,
        string username,
        string password,
        CancellationToken ct)
    {
        // When the site has no path, the home is built from its name; for example, "example.com"
        // becomes "/www/wwwroot/example.com".
        var home = site.Path ?? "/www/wwwroot/" + site.Name;

        return CommandAsync(
            new AaPanelCall(
                "ftp",
                "AddUser",
                [
                    Pair("ftp_username", username),
                    Pair("ftp_password", password),
                    Pair("path", home),
                    Pair("ps", site.Name),
                    Pair("pid", Id(site.Id))
                ]),
            ct);
    }

    /// <summary>
    /// The running flag picks the action, SiteStart or SiteStop, and both are sent the site's id
    /// and name.
    /// </summary>
    public Task<AaPanelResult> SetSiteRunningAsync(
        AaPanelSite site,
        bool running,
        CancellationToken ct) =>
        CommandAsync(
            new AaPanelCall(
                "site",
                running ? "SiteStart" : "SiteStop",
                [Pair("id", Id(site.Id)), Pair("name", site.Name)]),
            ct);

    public async Task<AaPanelResult> DeleteSiteAsync(AaPanelSite site, CancellationToken ct)
    {
        var call = new AaPanelCall(
            "site",
            "DeleteSite",
            [
                Pair("id", Id(site.Id)),
                Pair("webname", site.Name),
                Pair("ftp", "1"),
                Pair("database", "1"),
                Pair("path", "1")
            ]);

        var reply = await _channel.SendAsync(call, ct);
        // A site the panel no longer has counts as deleted.
        if (AaPanelReplyReader.Plain(reply) is not ({ } deleted, var sentence))
        {
            // A reply with no status is reported as a malformed answer, with its HTTP status.
            throw AaPanelReplyReader.Malformed(call.Name, reply.HttpStatus, "the answer has no status");
        }

        // A false status whose sentence is not a missing-site sentence goes to Classify, which may
        // throw.
        return deleted || AaPanelRefusals.IsSiteMissing(sentence)
            ? AaPanelResult.Accept()
            : AaPanelResult.Refuse(Classify(call, reply, sentence));
    }

    /// <summary>
    /// This call identifies the site by its name, not by its id.
    /// </summary>
    public Task<AaPanelResult> SetPhpVersionAsync(
        AaPanelSite site,
        string phpVersion,
        CancellationToken ct) =>
        CommandAsync(
            new AaPanelCall(
                "site",
                "SetPHPVersion",
                [Pair("siteName", site.Name), Pair("version", phpVersion)]),
            ct);

    public Task<AaPanelResult> SetFtpPasswordAsync(
        AaPanelFtpUser user,
        string password,
        CancellationToken ct) =>
        CommandAsync(
            new AaPanelCall(
                "ftp",
                "SetUserPassword",
                [Pair("id", Id(user.Id)), Pair("ftp_username", user.Name), Pair("new_password", password)]),
            ct);

    private static KeyValuePair<string, string> Pair(string name, string value) =>
        new(name, value);

    /// <summary>
    /// The invariant culture keeps the id as plain digits, whatever the thread culture is.
    /// </summary>
    private static string Id(long id) => id.ToString(CultureInfo.InvariantCulture);

    /// <summary>Walks a table the panel pages, keeping every row.</summary>
    private async Task<IReadOnlyList<T>> ReadTableAsync<T>(
        string table,
        string? search,
        Func<string, AaPanelReply, IReadOnlyList<T>> read,
        CancellationToken ct)
    {
        var rows = new List<T>();

        // Pages are numbered from 1.
        for (var page = 1; page <= MaximumPages; page++)
        {
            // Ordering by ascending id makes every page follow the same order.
            var fields = new List<KeyValuePair<string, string>>
            {
                Pair("table", table),
                Pair("p", page.ToString(CultureInfo.InvariantCulture)),
                Pair("limit", PageSize.ToString(CultureInfo.InvariantCulture)),
                Pair("order", "id asc"),
                Pair("type", "-1")
            };

            // The search field is sent only when a search is given, so a full listing carries no
            // search argument.
            if (search is not null)
            {
                fields.Add(Pair("search", search));
            }

            var call = new AaPanelCall("data", "getData", fields);
            var reply = await _channel.SendAsync(call, ct);
            var pageRows = read(call.Name, reply);
            rows.AddRange(pageRows);

            // For example, 250 rows arrive as pages of 100, 100 and 50, and the walk returns after
            // the third page.
            if (pageRows.Count < PageSize)
            {
                return rows;
            }
        }

        // Reached only after 1000 full pages; it is reported as a malformed answer with no HTTP
        // status.
        throw new AaPanelApiException(
            "data/getData",
            AaPanelFailureKind.MalformedAnswer,
            null,
            "the listing did not end within the pages the plugin reads");
    }

    /// <summary>
    /// Shared by every command that expects only a status: true gives Accept, and false gives a
    /// classified refusal.
    /// </summary>
    private async Task<AaPanelResult> CommandAsync(AaPanelCall call, CancellationToken ct)
    {
        var reply = await _channel.SendAsync(call, ct);
        if (AaPanelReplyReader.Plain(reply) is not ({ } accepted, var sentence))
        {
            throw AaPanelReplyReader.Malformed(call.Name, reply.HttpStatus, "the answer has no status");
        }

        return accepted ? AaPanelResult.Accept() : AaPanelResult.Refuse(Classify(call, reply, sentence));
    }

    /// <summary>
    /// Used when a reply did not give the expected value; only a false status counts as a refusal,
    /// and any other shape throws.
    /// </summary>
    private PanelRefusalReason Refusal(AaPanelCall call, AaPanelReply reply) =>
        AaPanelReplyReader.Plain(reply) is (false, var sentence)
            ? Classify(call, reply, sentence)
            : throw AaPanelReplyReader.Malformed(
                call.Name,
                reply.HttpStatus,
                "the answer is neither the value nor a refusal");

    /// <summary>
    /// Maps a refusal sentence to a known reason; a sentence with no known reason throws
    /// UnrecognisedRefusal instead of returning.
    /// </summary>
    private PanelRefusalReason Classify(AaPanelCall call, AaPanelReply reply, string sentence)
    {
        var reason = AaPanelRefusals.Classify(sentence);
        if (reason is null)
        {
            throw new AaPanelApiException(
                call.Name,
                AaPanelFailureKind.UnrecognisedRefusal,
                reply.HttpStatus,
                "the panel refused for a reason the plugin does not recognise");
        }

        // The log line holds the call name and the reason, not the panel's sentence.
        _logger.LogWarning("aaPanel {Action} was refused ({Reason}).", call.Name, reason.Value);
        return reason.Value;
    }
}
