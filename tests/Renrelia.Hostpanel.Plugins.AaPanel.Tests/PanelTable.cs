using System.Net;
using Hostpanel.Sdk.Plugins.Http;
using Hostpanel.Sdk.Plugins.Provisioning;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Renrelia.Hostpanel.Plugins.AaPanel.Application;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Tests;

/// <summary>
/// Plays the panel from a table of JSON answers, one per action (per table for <c>data/getData</c>:
/// "sites" and "ftps"), and keeps each call as its action and form.
/// </summary>
internal sealed class PanelTable(Dictionary<string, string> answers, HttpStatusCode status = HttpStatusCode.OK)
    : HttpMessageHandler, IPanelTransport
{
    public const string Ok = """{"status": true, "msg": "ok"}""";
    public const string Site = """{"data": [{"id": 5, "name": "shop.test", "path": "/www/wwwroot/shop.test", "status": "1", "php_version": "82", "ps": "client-7"}]}""";
    public const string FtpUser = """{"data": [{"id": 9, "pid": 5, "name": "shopuser"}]}""";

    public static readonly PanelServerConnection Server = new(1, "panel.test", 7800, false, "key");
    public static readonly PanelService Service = new(3, "shopuser@shop.test");

    public List<string> Calls { get; } = [];

    /// <summary>The provider as the host builds it, talking to this table.</summary>
    public AaPanelProvisioningProvider Provider() =>
        new(new ConfigurationBuilder().Build(), NullLogger<AaPanelProvisioningProvider>.Instance, this);

    public HttpClient CreateClient(PanelServerConnection server) => new(this, disposeHandler: false);

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var action = request.RequestUri!.Query["?action=".Length..];
        var form = await request.Content!.ReadAsStringAsync(ct);
        Calls.Add($"{action} {form}");
        var key = action == "getData" ? form.Contains("table=sites") ? "sites" : "ftps" : action;
        return new HttpResponseMessage(status) { RequestMessage = request, Content = new StringContent(answers[key]) };
    }
}
