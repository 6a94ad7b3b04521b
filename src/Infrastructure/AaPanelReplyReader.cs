using System.Globalization;
using System.Text.Json;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain.Enums;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.AaPanel.Infrastructure.Dtos;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Infrastructure;

/// <summary>
/// What one answer from the panel means, as the data it says and no more. Every reader names the action a
/// bad answer is attributed to in the exception it raises, so a page of rows that does not have the shape
/// the panel promises shows up as that call's <see cref="AaPanelFailureKind.MalformedAnswer"/>, not as a
/// crash the caller gets for a call it never made.
/// </summary>
internal static class AaPanelReplyReader
{
    /// <summary>Turns the raw body of an answer into the part every call can be read from.</summary>
    /// <exception cref="AaPanelApiException">When the body is not JSON at all.</exception>
    public static AaPanelReply Parse(string action, int httpStatus, byte[] body)
    {
        try
        {
            using var document = JsonDocument.Parse(body);

            // Cloned so the root stays readable after the document is disposed at the end of this
            // block.
            return new AaPanelReply(httpStatus, document.RootElement.Clone());
        }
        catch (JsonException)
        {
            // Only JsonException is turned into MalformedAnswer, so an empty body gets this kind
            // too.
            throw Malformed(action, httpStatus, "the answer is not JSON");
        }
    }

    /// <summary>
    /// Reads a plain answer: an object whose "status" is a boolean, with its "msg" where there is one.
    /// <c>null</c> for any other answer.
    /// </summary>
    public static (bool Ok, string? Message)? Plain(AaPanelReply reply)
    {
        // A "status" written as the string "true" or as 1 is not a plain answer, and gives null.
        if (reply.Root.ValueKind != JsonValueKind.Object || !reply.Root.TryGetProperty("status", out JsonElement status) ||
            status.ValueKind is not (JsonValueKind.True or JsonValueKind.False))
        {
            return null;
        }

        return (status.GetBoolean(), Text(reply.Root, "msg"));
    }

    /// <summary>The panel's own <c>version</c>, where the answer carries one.</summary>
    public static string? Version(AaPanelReply reply)
    {
        if (reply.Root.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        string? version = Text(reply.Root, "version");

        // A blank or whitespace-only version counts as no version.
        return string.IsNullOrWhiteSpace(version) ? null : version.Trim();
    }

    /// <summary>One page of the websites.</summary>
    public static IReadOnlyList<AaPanelSite> Sites(string action, AaPanelReply reply)
    {
        var sites = new List<AaPanelSite>();

        foreach (JsonElement row in Rows(action, reply))
        {
            long? id = Number(row, "id");
            string? name = Text(row, "name");

            // An empty name counts as missing, the same as an absent one.
            if (id is null || string.IsNullOrEmpty(name))
            {
                throw Malformed(action, reply.HttpStatus, "a website of the page has no id or no name");
            }

            // The site is active only when status reads "1", whether it was sent as a number or a
            // string. Any other value, or none, means inactive.
            sites.Add(new AaPanelSite(
                id.Value,
                name,
                Text(row, "path"),
                Scalar(row, "status") == "1",
                AaPanelPhpVersions.FromListing(Text(row, "php_version")),
                Text(row, "ps")));
        }

        return sites;
    }

    /// <summary>One page of the FTP accounts, each with the id of the site it belongs to.</summary>
    public static IReadOnlyList<AaPanelFtpUser> FtpUsers(string action, AaPanelReply reply)
    {
        var users = new List<AaPanelFtpUser>();

        foreach (JsonElement row in Rows(action, reply))
        {
            long? id = Number(row, "id");
            string? name = Text(row, "name");

            if (id is null || string.IsNullOrEmpty(name))
            {
                throw Malformed(action, reply.HttpStatus, "an FTP user of the page has no id or no name");
            }

            // A missing or unreadable pid becomes 0.
            users.Add(new AaPanelFtpUser(id.Value, Number(row, "pid") ?? 0, name));
        }

        return users;
    }

    /// <summary>The versions the panel answered, each once and in the order it gave them.</summary>
    public static IReadOnlyList<string> PhpVersions(string action, AaPanelReply reply)
    {
        if (reply.Root.ValueKind != JsonValueKind.Array)
        {
            throw Malformed(action, reply.HttpStatus, "the answer is not a list of PHP versions");
        }

        var versions = new List<string>();

        foreach (JsonElement element in reply.Root.EnumerateArray())
        {
            // Entries that are not objects, or that have no string version, are skipped here
            // without failing the call, unlike a bad row in Rows.
            string? version = element.ValueKind == JsonValueKind.Object ? Text(element, "version") : null;

            // Duplicates are compared ordinally and the first one is kept: A, A, B gives A, B.
            if (AaPanelPhpVersions.IsCode(version) && !versions.Contains(version, StringComparer.Ordinal))
            {
                versions.Add(version);
            }
        }

        return versions;
    }

    /// <summary>
    /// The website a create call made and whether its FTP account was made too. <c>null</c> where the
    /// answer does not say a website was created.
    /// </summary>
    public static AaPanelCreatedSite? CreatedSite(string action, AaPanelReply reply)
    {
        // siteStatus must be JSON true; the string "true" or the number 1 gives null.
        if (reply.Root.ValueKind != JsonValueKind.Object || !reply.Root.TryGetProperty("siteStatus", out JsonElement site) ||
            site.ValueKind != JsonValueKind.True)
        {
            return null;
        }

        // Once the site is reported as created, a missing or unreadable siteId is a malformed
        // answer, not a null.
        long siteId = Number(reply.Root, "siteId") ??
                      throw Malformed(action, reply.HttpStatus, "the panel created a website but did not say which");

        // A missing ftpStatus, or any value other than JSON true, reads as no FTP account made.
        bool ftp = reply.Root.TryGetProperty("ftpStatus", out JsonElement status) && status.ValueKind == JsonValueKind.True;

        return new AaPanelCreatedSite(siteId, ftp);
    }

    /// <summary>A page the panel answered, as the rows in it and nothing else.</summary>
    /// <exception cref="AaPanelApiException">When the answer does not carry a page of rows.</exception>
    private static IEnumerable<JsonElement> Rows(string action, AaPanelReply reply)
    {
        if (reply.Root.ValueKind != JsonValueKind.Object || !reply.Root.TryGetProperty("data", out JsonElement data) ||
            data.ValueKind != JsonValueKind.Array)
        {
            throw Malformed(action, reply.HttpStatus, "the answer is not a page of rows");
        }

        // Every row is checked before any is returned, so one bad row fails the whole page. An
        // empty data array gives no rows.
        var rows = new List<JsonElement>();

        foreach (JsonElement row in data.EnumerateArray())
        {
            if (row.ValueKind != JsonValueKind.Object)
            {
                throw Malformed(action, reply.HttpStatus, "a row of the page is not an object");
            }

            rows.Add(row);
        }

        return rows;
    }

    /// <summary>A JSON string field, or <c>null</c> where the panel left it out or did not write it as a string.</summary>
    private static string? Text(JsonElement element, string name)
    {
        return element.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;
    }

    /// <summary>
    /// A JSON field the panel writes as a number in one edition and as a string of that number in another,
    /// or <c>null</c> where it gave it neither way.
    /// </summary>
    private static string? Scalar(JsonElement element, string name)
    {
        if (!element.TryGetProperty(name, out JsonElement value))
        {
            return null;
        }

        return value.ValueKind switch
        {
            JsonValueKind.String => value.GetString(),
            JsonValueKind.Number => value.GetRawText(),
            _ => null,
        };
    }

    /// <summary>
    /// A JSON field the panel writes as a number in one edition and as a string of that number in another:
    /// read either way or not at all.
    /// </summary>
    private static long? Number(JsonElement element, string name)
    {
        // NumberStyles.None accepts digits only. "12" gives 12, while "-1", " 12", "1.0" and
        // anything above long.MaxValue give null.
        return long.TryParse(Scalar(element, name), NumberStyles.None, CultureInfo.InvariantCulture, out long value)
            ? value
            : null;
    }

    public static AaPanelApiException Malformed(string action, int httpStatus, string problem)
    {
        return new AaPanelApiException(action, AaPanelFailureKind.MalformedAnswer, httpStatus, problem);
    }
}
