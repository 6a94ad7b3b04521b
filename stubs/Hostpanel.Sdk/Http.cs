// Stands in for the host program's SDK, which can't be had: the HTTP helpers a plug-in reaches its panel through.
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;

namespace Hostpanel.Sdk.Plugins.Http;

/// <summary>Gives a plug-in the HttpClient the host has set up for one server.</summary>
public interface IPanelTransport
{
    HttpClient CreateClient(PanelServerConnection server);
}

/// <summary>An HTTP exchange that went wrong, with what went wrong.</summary>
public sealed class PluginHttpException(PluginHttpFault fault, Exception? inner = null)
    : Exception($"The HTTP exchange failed ({fault}).", inner)
{
    public PluginHttpFault Fault { get; } = fault;
}

/// <summary>Sends a request and reads its answer within time and size bounds, on the given clock.</summary>
public sealed class PluginHttp(TimeProvider timeProvider)
{
    /// <summary>Returns once the headers are in; the caller's own cancellation passes through as it is.</summary>
    public async Task<HttpResponseMessage> SendAsync(
        HttpClient http, HttpRequestMessage request, TimeSpan headersTimeout, CancellationToken ct)
    {
        using var timeout = new CancellationTokenSource(headersTimeout, timeProvider);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, timeout.Token);

        try
        {
            return await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, linked.Token);
        }
        catch (OperationCanceledException e) when (!ct.IsCancellationRequested)
        {
            throw new PluginHttpException(PluginHttpFault.TimedOut, e);
        }
        catch (HttpRequestException e)
        {
            throw new PluginHttpException(PluginHttpFault.Transport, e);
        }
    }

    /// <summary>The answer must come from the scheme, host and port that were asked.</summary>
    public static void EnsureFinalHost(HttpResponseMessage response, Uri expected)
    {
        var actual = response.RequestMessage?.RequestUri;
        if (actual is null
            || Uri.Compare(actual, expected, UriComponents.SchemeAndServer, UriFormat.Unescaped,
                StringComparison.OrdinalIgnoreCase) != 0)
        {
            throw new PluginHttpException(PluginHttpFault.UnexpectedHost);
        }
    }

    /// <summary>The body's bytes; reading stops as soon as there are more than <paramref name="maxBytes"/>.</summary>
    public async Task<byte[]> ReadBoundedAsync(
        HttpResponseMessage response, int maxBytes, TimeSpan timeout, CancellationToken ct)
    {
        if (response.Content.Headers.ContentLength > maxBytes)
        {
            throw new PluginHttpException(PluginHttpFault.ResponseTooLarge);
        }

        using var deadline = new CancellationTokenSource(timeout, timeProvider);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, deadline.Token);

        try
        {
            await using var body = await response.Content.ReadAsStreamAsync(linked.Token);
            using var bytes = new MemoryStream();
            var chunk = new byte[81920];
            int read;
            while ((read = await body.ReadAsync(chunk, linked.Token)) > 0)
            {
                if (bytes.Length + read > maxBytes)
                {
                    throw new PluginHttpException(PluginHttpFault.ResponseTooLarge);
                }

                bytes.Write(chunk, 0, read);
            }

            return bytes.ToArray();
        }
        catch (OperationCanceledException e) when (!ct.IsCancellationRequested)
        {
            throw new PluginHttpException(PluginHttpFault.TimedOut, e);
        }
        catch (Exception e) when (e is HttpRequestException or IOException)
        {
            throw new PluginHttpException(PluginHttpFault.Transport, e);
        }
    }
}
