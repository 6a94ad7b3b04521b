using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.AaPanel.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain.Enums;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain.Exceptions;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Application.Operations;

/// <summary>
/// Creates an aaPanel account — a website and then its FTP account, two calls that are not one panel
/// transaction. An alias account is never created here and is refused without a request. A site this
/// request made whose FTP account is then refused is deleted again; a site found already standing is
/// kept.
/// </summary>
internal sealed class AaPanelAccountCreation
{
    private const string CreateAction = "AddSite";

    private readonly ILogger _logger;

    public AaPanelAccountCreation(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// What the request's own content refuses, when anything does: an alias account, a username,
    /// password or domain outside aaPanel's rules, a plan that is not a PHP version, or a client
    /// reference that is not valid.
    /// </summary>
    public static PanelRefusalReason? InputRefusal(PanelCreateAccountContext context)
    {
        // The order decides which reason is reported when several fields fail: alias, username,
        // password, domain, plan, then client reference.
        if (context.Level == PanelAccountLevel.Alias)
        {
            return PanelRefusalReason.RequestRejected;
        }

        if (!AaPanelUsernames.IsValid(context.Username))
        {
            return PanelRefusalReason.UsernameRejected;
        }

        if (!AaPanelPasswords.IsAccepted(context.Password))
        {
            return PanelRefusalReason.PasswordRejected;
        }

        if (!AaPanelDomains.IsValid(context.DomainName))
        {
            return PanelRefusalReason.DomainRejected;
        }

        if (!AaPanelPhpVersions.IsCode(context.Package.Name))
        {
            return PanelRefusalReason.PackageRejected;
        }

        // The client reference also becomes the site's note, which is how a later attempt
        // recognises a site this account left behind.
        return AaPanelClientReferences.IsValid(context.Client.ClientReference)
            ? null
            : PanelRefusalReason.RequestRejected;
    }

    public async Task<PanelCreateResult> RunAsync(
        IAaPanelApi api, PanelCreateAccountContext context, CancellationToken ct)
    {
        var reference = AaPanelAccountRef.Create(context.Username, context.DomainName);
        var note = context.Client.ClientReference;

        // The account is read first, so a repeated request reports the account as existing instead
        // of making a second one.
        var account = await AaPanelAccountReader.ReadAsync(api, reference, ct);
        if (account.IsComplete)
        {
            return PanelCreateResult.AlreadyExists(reference.Text, reference.Domain);
        }

        // An FTP account of that name without its site is not taken over.
        if (account.FtpUser is not null)
        {
            return PanelCreateResult.Refused(PanelRefusalReason.UsernameRejected);
        }

        if (account.Site is { } existing)
        {
            // A site carrying this request's note but no FTP account is taken as an earlier attempt at
            // this account and completed; any other site of that domain is not this account.
            return string.Equals(existing.Note, note, StringComparison.Ordinal)
                ? await CompleteAsync(api, context, reference, existing, madeNow: false, ct)
                : PanelCreateResult.Refused(PanelRefusalReason.DomainRejected);
        }

        // A PHP version the panel does not list is refused before the site is created.
        var phpVersions = await api.ListPhpVersionsAsync(ct);
        // Ordinal match: the plan name must equal a version the panel lists exactly, case
        // included.
        if (!phpVersions.Contains(context.Package.Name, StringComparer.Ordinal))
        {
            return PanelCreateResult.Refused(PanelRefusalReason.PackageRejected);
        }

        var created = await api.CreateSiteAsync(AaPanelNewSite.For(reference, context.Package.Name, note, context.Password), ct);
        if (created.Outcome == AaPanelOutcome.Refused)
        {
            // A refusal may still mean an earlier request made the account, so it is checked
            // before it counts.
            return await AfterRefusalAsync(api, reference, created.Refusal, context.Service.ServiceId, ct);
        }

        // When the panel made the FTP account along with the site, no second call is needed.
        if (created.Value.FtpCreated)
        {
            LogCreated(context);
            return PanelCreateResult.Created(reference.Text);
        }

        // The site was made and its FTP account was not: the site the panel now lists must be the one
        // it reported as created before the FTP account is added to it.
        var site = await api.FindSiteAsync(reference.Domain, ct);
        // The ids must match so the FTP account is never added to another site of that domain. A
        // mismatch or a missing site is treated as a malformed answer and thrown, not refused,
        // since which site stands is then unknown.
        return site is not null && site.Id == created.Value.SiteId
            ? await CompleteAsync(api, context, reference, site, madeNow: true, ct)
            : throw new AaPanelApiException(
                CreateAction, AaPanelFailureKind.MalformedAnswer,
                message: "the panel does not list the website it reported as created");
    }

    private async Task<PanelCreateResult> CompleteAsync(
        IAaPanelApi api, PanelCreateAccountContext context, AaPanelAccountRef reference, AaPanelSite site,
        bool madeNow, CancellationToken ct)
    {
        var added = await api.AddFtpUserAsync(site, reference.Username, context.Password, ct);
        if (added.Outcome == AaPanelOutcome.Accepted)
        {
            LogCreated(context);
            return PanelCreateResult.Created(reference.Text);
        }

        // A site this request made is deleted again, so the account can be created anew. A site found
        // already standing is left where it is: deleting it could remove one a person made.
        if (madeNow)
        {
            // The outcome of the delete is not checked; the FTP refusal is reported either way.
            await api.DeleteSiteAsync(site, ct);
        }

        _logger.LogWarning(
            "aaPanel refused the FTP user of service {ServiceId} ({Reason}).",
            context.Service.ServiceId, added.Refusal);

        return PanelCreateResult.Refused(added.Refusal);
    }

    /// <summary>
    /// What a refused <c>AddSite</c> turns out to mean: an earlier request whose answer was lost may
    /// have made the account, so the account is read before the refusal counts, and a complete one is
    /// reported as existing. Nothing is undone here.
    /// </summary>
    private async Task<PanelCreateResult> AfterRefusalAsync(
        IAaPanelApi api, AaPanelAccountRef reference, PanelRefusalReason refusal, int serviceId, CancellationToken ct)
    {
        // Read again after the refusal: a complete account means an earlier request already made
        // it.
        var account = await AaPanelAccountReader.ReadAsync(api, reference, ct);
        if (account.IsComplete)
        {
            return PanelCreateResult.AlreadyExists(reference.Text, reference.Domain);
        }

        _logger.LogWarning(
            "aaPanel refused to create the account of service {ServiceId} ({Reason}).", serviceId, refusal);

        return PanelCreateResult.Refused(refusal);
    }

    private void LogCreated(PanelCreateAccountContext context) =>
        _logger.LogInformation(
            "aaPanel account created for service {ServiceId} on server {ServerId}.",
            context.Service.ServiceId, context.Server.ServerId);
}
