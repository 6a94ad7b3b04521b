/*
 * Turns the panel's version answer into a connection test result, and turns an AaPanelApiException
 * into a failure outcome, logging the failure kind with the server id.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.AaPanel.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain.Enums;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain.Exceptions;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Application.Operations;

/// <summary>Asks the panel for its version, and says what stood in the way when it gives none.</summary>
internal sealed class AaPanelConnectionTest
{
    private readonly ILogger _logger;

    public AaPanelConnectionTest(ILogger logger)
    {
        _logger = logger;
    }

    public async Task<PanelConnectionTestResult> RunAsync(IAaPanelApi api, int serverId, CancellationToken ct)
    {
        try
        {
            // An answer read without a version, such as {"status": true} in RuleTests, counts as
            // UnexpectedResponse.
            return await api.ReadVersionAsync(ct) is { } version
                ? PanelConnectionTestResult.Connected(version)
                : PanelConnectionTestResult.Failed(PanelConnectionOutcome.UnexpectedResponse);
        }
        catch (AaPanelApiException e)
        {
            _logger.LogWarning("aaPanel connection test of server {ServerId} failed ({Kind}).", serverId, e.Kind);

            // Kinds not named here, such as MalformedAnswer or UnrecognisedRefusal, fall to
            // UnexpectedResponse. Only ApiDisabled gives Misconfigured, the outcome RuleTests
            // expects for a 302. Exceptions of other types are not caught here.
            return PanelConnectionTestResult.Failed(e.Kind switch
            {
                AaPanelFailureKind.TransportFailed or AaPanelFailureKind.TimedOut => PanelConnectionOutcome.Unreachable,
                AaPanelFailureKind.CredentialsRejected or AaPanelFailureKind.AddressNotAllowed
                    or AaPanelFailureKind.LockedOut => PanelConnectionOutcome.AccessDenied,
                AaPanelFailureKind.ApiDisabled => PanelConnectionOutcome.Misconfigured,
                _ => PanelConnectionOutcome.UnexpectedResponse,
            });
        }
    }
}
