using System.Net;
using System.Net.Http.Headers;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Http;
using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain.Enums;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.AaPanel.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.AaPanel.Infrastructure.Dtos;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Infrastructure;

/// <summary>
/// One answer the panel made to a signed call, worked out and nothing more: every way the call can go
/// wrong, a redirect included, leaves this already a <see cref="AaPanelApiException"/> carrying the right
/// failure kind, and what comes back is the body with the caller's place to read it from
/// (<see cref="AaPanelReply"/>). What the body means is <see cref="AaPanelReplyReader"/>'s business.
/// </summary>
/// <remarks>
/// A redirect is never treated as an answer: any HTTP 3xx is raised as
/// <see cref="AaPanelFailureKind.ApiDisabled"/> right away.
/// </remarks>
internal sealed class AaPanelChannel : IDisposable
{
    /// <summary>A bound on the size of an answer, so a panel cannot grow memory without limit.</summary>
    public const int MaxResponseBytes = 16 * 1024 * 1024;

    /// <summary>How long the panel gets to begin answering once asked.</summary>
    public static readonly TimeSpan HeadersTimeout = TimeSpan.FromSeconds(60);

    /// <summary>How long a legitimate answer takes to arrive.</summary>
    public static readonly TimeSpan BodyTimeout = TimeSpan.FromSeconds(60);

    private const string JsonMediaType = "application/json";

    private readonly HttpClient _http;
    private readonly AaPanelEndpoint _endpoint;
    private readonly PluginHttp _pluginHttp;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger _logger;

    public AaPanelChannel(HttpClient http, AaPanelEndpoint endpoint, PluginHttp pluginHttp, TimeProvider timeProvider, ILogger logger)
    {
        _http = http;
        _endpoint = endpoint;
        _pluginHttp = pluginHttp;
        _timeProvider = timeProvider;
        _logger = logger;
    }

    public void Dispose()
    {
        // The channel owns the HttpClient it was given, and disposing the channel disposes it.
        _http.Dispose();
    }

    /// <summary>
    /// Asks the panel, and gives back what it said. Throws <see cref="AaPanelApiException"/> for every
    /// answer outside 2xx, every answer too large to read, every answer from an address this plugin
    /// never asked, and every call the panel refuses to accept at all.
    /// </summary>
    public async Task<AaPanelReply> SendAsync(AaPanelCall call, CancellationToken ct)
    {
        using HttpRequestMessage request = BuildRequest(call);

        // Stays null until the panel's headers arrive, so a transport failure or timeout before
        // then is reported with no HTTP status; after that, the real status goes into the
        // exception.
        int? status = null;

        try
        {
            using HttpResponseMessage response = await _pluginHttp.SendAsync(_http, request, HeadersTimeout, ct);
            status = (int)response.StatusCode;

            // Checked before the status, so an answer from another address is reported as
            // UnexpectedHost, even if its status is 2xx or 3xx.
            PluginHttp.EnsureFinalHost(response, _endpoint.BaseAddress);
            // The status is settled before the body is read, so the body of a non-2xx answer is
            // never read.
            ThrowForStatus(call, response.StatusCode);

            byte[] body = await _pluginHttp.ReadBoundedAsync(response, MaxResponseBytes, BodyTimeout, ct);
            // A body that is not JSON raises AaPanelApiException here, not PluginHttpException, so
            // it passes the catch below unchanged.
            var reply = AaPanelReplyReader.Parse(call.Name, status.Value, body);
            // A refused key or address can come back with a 2xx status, so it is only found once
            // the body is parsed.
            ThrowIfRequestRejected(call, reply);

            return reply;
        }
        catch (PluginHttpException e)
        {
            // Whatever status was known when the fault happened goes with the exception.
            throw Failure(call.Name, status, e.Fault);
        }
    }

    private void ThrowForStatus(AaPanelCall call, HttpStatusCode statusCode)
    {
        int status = (int)statusCode;

        // 3xx is tested before the general non-2xx check, because that check would catch it under
        // the wrong kind: 302 gives ApiDisabled, 404 gives UnexpectedStatus.
        if (status is >= 300 and < 400)
        {
            _logger.LogWarning("aaPanel {Action} was redirected (HTTP {Status}); the API is off.", call.Name, status);

            throw new AaPanelApiException(
                call.Name,
                AaPanelFailureKind.ApiDisabled,
                status,
                "the panel redirected the request: its API is switched off or did not see a signature");
        }

        if (status is < 200 or >= 300)
        {
            _logger.LogWarning("aaPanel {Action} answered HTTP {Status}.", call.Name, status);

            throw new AaPanelApiException(call.Name, AaPanelFailureKind.UnexpectedStatus, status, "unexpected status");
        }
    }

    /// <summary>
    /// Three plain refusals are recognised: the key that was rejected, too many wrong keys, and an address
    /// not on the panel's allowlist. Only an answer carrying a "status" of <c>false</c> and a message is
    /// read as a refusal.
    /// </summary>
    /// <exception cref="AaPanelApiException">When the panel did not allow the call.</exception>
    private void ThrowIfRequestRejected(AaPanelCall call, AaPanelReply reply)
    {
        (bool Ok, string Message)? plain = AaPanelReplyReader.Plain(reply);

        // Returns when the answer is not a plain one, when its status is true, or when it has no
        // message.
        if (plain is not { Ok: false, Message: { } message })
        {
            return;
        }

        // Surrounding whitespace is dropped, and every comparison below ignores case.
        string trimmed = message.Trim();

        AaPanelFailureKind? kind = null;

        // The key and lockout messages must match whole; the address message is matched only by
        // its start, so any text after that prefix does not stop the match.
        if (string.Equals(trimmed, "Secret key verification failed", StringComparison.OrdinalIgnoreCase))
        {
            kind = AaPanelFailureKind.CredentialsRejected;
        }
        else if (trimmed.StartsWith("IP validation failed", StringComparison.OrdinalIgnoreCase))
        {
            kind = AaPanelFailureKind.AddressNotAllowed;
        }
        else if (string.Equals(trimmed, "20 consecutive verification failures, prohibited for 1 hour", StringComparison.OrdinalIgnoreCase))
        {
            kind = AaPanelFailureKind.LockedOut;
        }

        // Any other status-false message is not raised here; the caller reads it from the reply.
        if (kind is { } refused)
        {
            _logger.LogWarning("aaPanel {Action} was not allowed ({Kind}).", call.Name, refused);

            throw new AaPanelApiException(
                call.Name,
                refused,
                reply.HttpStatus,
                "the panel did not accept the signature or the caller's address");
        }
    }

    private HttpRequestMessage BuildRequest(AaPanelCall call)
    {
        // Each request is signed with the time it is built at, so every call carries its own
        // request_time.
        return new HttpRequestMessage(HttpMethod.Post, _endpoint.ActionUri(call.Route, call.Action))
        {
            // The signature fields go in the form body, ahead of the action's own fields.
            Content = new FormUrlEncodedContent([.. _endpoint.Sign(_timeProvider.GetUtcNow()), .. call.Arguments]),
            Headers = { Accept = { new MediaTypeWithQualityHeaderValue(JsonMediaType) } },
        };
    }

    private AaPanelApiException Failure(string action, int? status, PluginHttpFault fault)
    {
        _logger.LogWarning("aaPanel {Action} could not get a usable answer ({Fault}).", action, fault);

        // A fault not listed here throws ArgumentOutOfRangeException in place of an
        // AaPanelApiException.
        return fault switch
        {
            PluginHttpFault.ResponseTooLarge => new AaPanelApiException(action, AaPanelFailureKind.ResponseTooLarge, status, "the answer is too large"),
            PluginHttpFault.UnexpectedHost => new AaPanelApiException(action, AaPanelFailureKind.UnexpectedHost, status, "the answer did not come from the panel's address"),
            PluginHttpFault.Transport => new AaPanelApiException(action, AaPanelFailureKind.TransportFailed, status, "the connection to the panel failed"),
            PluginHttpFault.TimedOut => new AaPanelApiException(action, AaPanelFailureKind.TimedOut, status, "the panel did not answer in time"),
            _ => throw new ArgumentOutOfRangeException(nameof(fault), fault, "Unknown plugin HTTP fault."),
        };
    }
}
