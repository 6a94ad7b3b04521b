using Renrelia.Hostpanel.Plugins.AaPanel.Domain;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Application.Interfaces;

/// <summary>
/// The panel's operations as the plugin uses them. A refusal comes back as an <see cref="AaPanelResult"/>;
/// a call that gets no usable answer throws <see cref="Domain.Exceptions.AaPanelApiException"/>.
/// </summary>
internal interface IAaPanelApi
{
    /// <summary>The panel's version; <c>null</c> where its answer carries none.</summary>
    Task<string> ReadVersionAsync(CancellationToken ct);

    Task<AaPanelSite?> FindSiteAsync(string domain, CancellationToken ct);

    Task<AaPanelFtpUser?> FindFtpUserAsync(string username, CancellationToken ct);

    Task<IReadOnlyList<AaPanelSite>> ListSitesAsync(CancellationToken ct);

    Task<IReadOnlyList<AaPanelFtpUser>> ListFtpUsersAsync(CancellationToken ct);

    Task<IReadOnlyList<string>> ListPhpVersionsAsync(CancellationToken ct);

    Task<AaPanelResult<AaPanelCreatedSite>> CreateSiteAsync(AaPanelNewSite site, CancellationToken ct);

    Task<AaPanelResult> AddFtpUserAsync(AaPanelSite site, string username, string password, CancellationToken ct);

    Task<AaPanelResult> SetSiteRunningAsync(AaPanelSite site, bool running, CancellationToken ct);

    Task<AaPanelResult> DeleteSiteAsync(AaPanelSite site, CancellationToken ct);

    Task<AaPanelResult> SetPhpVersionAsync(AaPanelSite site, string phpVersion, CancellationToken ct);

    Task<AaPanelResult> SetFtpPasswordAsync(AaPanelFtpUser user, string password, CancellationToken ct);
}
