// Stands in for the aaPanel server, which can't be had here: websites and FTP users kept in memory,
// answering only the calls the plug-in's AaPanelApiClient makes, in the shapes AaPanelReplyReader reads
// and with the refusal sentences AaPanelRefusals and AaPanelChannel know.
// Settings: Key (the API key calls are signed with), PhpVersions (comma-separated version codes).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var keyDigest = Md5Hex(app.Configuration["Key"] ?? throw new InvalidOperationException("Set Key, the panel's API key."));
var phpVersions = (app.Configuration["PhpVersions"] ?? "00").Split(',', StringSplitOptions.TrimEntries);
var version = typeof(Site).Assembly.GetName().Version!.ToString();
var sites = new List<Site>();
var ftpUsers = new List<FtpUser>();
var nextId = 1L;
var gate = new object();

const string SiteMissing = "Specified site does NOT exist";
const string PhpVersionMissing = "Requested PHP version does NOT exist!";

app.MapPost("/{route}", async (string route, string? action, HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    string Field(string name) => form[name].ToString();
    long Number(string name) => long.TryParse(Field(name), out var number) ? number : 0;

    // Only the signed token is checked here, while aaPanel also refuses callers outside its API IP
    // allow-list, with the "IP validation failed" sentence RuleTests uses.
    if (Md5Hex(Field("request_time") + keyDigest) != Field("request_token"))
    {
        return Refused("Secret key verification failed");
    }

    lock (gate)
    {
        switch ($"{route}/{action}")
        {
            case "system/GetSystemTotal":
                return Results.Json(new { version });

            case "data/getData":
                var page = Math.Max(1, (int)Number("p"));
                var limit = Math.Max(1, (int)Number("limit"));
                var search = Field("search");
                IEnumerable<object>? rows = Field("table") switch
                {
                    "sites" => sites.Where(site => site.Name.Contains(search, StringComparison.OrdinalIgnoreCase))
                        .Select(site => new
                        {
                            id = site.Id, name = site.Name, path = site.Path, status = site.Running ? "1" : "0",
                            php_version = site.PhpVersion, ps = site.Note,
                        }),
                    "ftps" => ftpUsers.Where(user => user.Name.Contains(search, StringComparison.OrdinalIgnoreCase))
                        .Select(user => new { id = user.Id, pid = user.SiteId, name = user.Name }),
                    _ => null,
                };
                return rows is null
                    ? Results.NotFound()
                    : Results.Json(new { data = rows.Skip((page - 1) * limit).Take(limit).ToList() });

            case "site/GetPHPVersion":
                return Results.Json(phpVersions.Select(code => new { version = code }));

            case "site/AddSite":
                var domain = JsonDocument.Parse(Field("webname")).RootElement.GetProperty("domain").GetString()!;
                if (!phpVersions.Contains(Field("version")))
                {
                    return Refused(PhpVersionMissing);
                }

                if (sites.Any(site => site.Name.Equals(domain, StringComparison.OrdinalIgnoreCase)))
                {
                    return Refused("The site you tried to add already exists!");
                }

                // Only records are added here, while aaPanel also makes the site's directory and
                // web server configuration.
                var added = new Site(nextId++, domain, Field("path"), Field("version"), Field("ps"));
                sites.Add(added);
                var ftpAdded = Field("ftp") == "true" && ftpUsers.All(user => user.Name != Field("ftp_username"));
                if (ftpAdded)
                {
                    ftpUsers.Add(new FtpUser(nextId++, added.Id, Field("ftp_username"), Field("ftp_password")));
                }

                return Results.Json(new { siteStatus = true, siteId = added.Id, ftpStatus = ftpAdded });

            case "site/SiteStart" or "site/SiteStop":
                if (sites.Find(site => site.Id == Number("id")) is not { } switched)
                {
                    return Refused(SiteMissing);
                }

                // Only the flag changes here, while aaPanel actually stops or starts serving the
                // site.
                switched.Running = action == "SiteStart";
                return Done(switched.Running ? "Site started" : "Site stopped");

            case "site/SetPHPVersion":
                if (sites.Find(site => site.Name.Equals(Field("siteName"), StringComparison.OrdinalIgnoreCase)) is not { } moved)
                {
                    return Refused(SiteMissing);
                }

                if (!phpVersions.Contains(Field("version")))
                {
                    return Refused(PhpVersionMissing);
                }

                moved.PhpVersion = Field("version");
                return Done("PHP version switched");

            case "site/DeleteSite":
                if (sites.Find(site => site.Id == Number("id")) is not { } deleted)
                {
                    return Refused(SiteMissing);
                }

                sites.Remove(deleted);
                if (Field("ftp") == "1")
                {
                    ftpUsers.RemoveAll(user => user.SiteId == deleted.Id);
                }

                return Done("Site deleted");

            case "ftp/AddUser":
                var name = Field("ftp_username");
                if (ftpUsers.Any(user => user.Name == name))
                {
                    return Refused($"User [{name}] exists!");
                }

                if (sites.All(site => site.Id != Number("pid")))
                {
                    return Refused(SiteMissing);
                }

                ftpUsers.Add(new FtpUser(nextId++, Number("pid"), name, Field("ftp_password")));
                return Done("FTP user added");

            case "ftp/SetUserPassword":
                if (ftpUsers.Find(user => user.Id == Number("id")) is not { } user)
                {
                    return Refused(SiteMissing);
                }

                user.Password = Field("new_password");
                return Done("Password changed");

            default:
                return Results.NotFound();
        }
    }
});

app.Run();

static IResult Done(string message) => Results.Json(new { status = true, msg = message });

static IResult Refused(string message) => Results.Json(new { status = false, msg = message });

static string Md5Hex(string text) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));

sealed class Site(long id, string name, string path, string phpVersion, string note)
{
    public long Id { get; } = id;
    public string Name { get; } = name;
    public string Path { get; } = path;
    public string PhpVersion { get; set; } = phpVersion;
    public string Note { get; } = note;
    public bool Running { get; set; } = true;
}

sealed class FtpUser(long id, long siteId, string name, string password)
{
    public long Id { get; } = id;
    public long SiteId { get; } = siteId;
    public string Name { get; } = name;
    public string Password { get; set; } = password;
}
