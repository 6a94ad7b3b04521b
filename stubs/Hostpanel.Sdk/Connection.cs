// Stands in for the host program's SDK, which can't be had: the server a plug-in is asked to work on, and its address.
namespace Hostpanel.Sdk.Plugins.Provisioning;

/// <summary>One panel server as the host holds it; <paramref name="AccessHash"/> is the panel's key.</summary>
public sealed record PanelServerConnection(int ServerId, string Hostname, int? Port, bool Secure, string? AccessHash);

public static class PanelServerAddress
{
    /// <summary>http (https when secure) to the server's host, on its port or else <paramref name="defaultPort"/>.</summary>
    /// <exception cref="ArgumentException">For an empty or malformed host, or a port outside 1–65535.</exception>
    public static Uri BaseUri(PanelServerConnection server, int defaultPort)
    {
        var port = server.Port ?? defaultPort;
        if (Uri.CheckHostName(server.Hostname) == UriHostNameType.Unknown || port is < 1 or > 65535)
        {
            throw new ArgumentException($"'{server.Hostname}' on port {port} is not a usable address.", nameof(server));
        }

        try
        {
            return new UriBuilder(server.Secure ? Uri.UriSchemeHttps : Uri.UriSchemeHttp, server.Hostname, port).Uri;
        }
        catch (UriFormatException e)
        {
            throw new ArgumentException($"'{server.Hostname}' is not a usable host.", nameof(server), e);
        }
    }
}
