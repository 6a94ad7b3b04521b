using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.AaPanel.Domain;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Infrastructure.Configuration;

/// <summary>
/// Where one control account's panel is reached and what a call to it is signed with, worked out once from
/// the control account itself.
/// </summary>
/// <remarks>
/// aaPanel names the call by its path and says which one it wants in the query string, with the signature
/// in the form body. The key is never held here as itself: only its md5, which is what the signature is
/// built from.
/// </remarks>
internal sealed class AaPanelEndpoint
{
    private readonly string _keyDigest;

    private AaPanelEndpoint(Uri baseAddress, string keyDigest)
    {
        BaseAddress = baseAddress;
        _keyDigest = keyDigest;
    }

    /// <summary>The panel's address; answers are expected from this host.</summary>
    public Uri BaseAddress { get; }

    public static AaPanelEndpoint? TryCreate(PanelServerConnection server)
    {
        // A key that fails the input rules gives no endpoint at all.
        if (!AaPanelInputRules.IsSendable(server.AccessHash))
        {
            return null;
        }

        Uri baseAddress;

        // An address that cannot be built gives null here, not an exception.
        try
        {
            baseAddress = PanelServerAddress.BaseUri(server, 7800);
        }
        catch (ArgumentException)
        {
            return null;
        }

        // Only the key's md5 is kept, never the key itself.
        return new AaPanelEndpoint(baseAddress, Md5Hex(server.AccessHash));
    }

    /// <summary>Where the call for <paramref name="action"/> on panel <paramref name="route"/> is posted to.</summary>
    public Uri ActionUri(string route, string action)
    {
        // Any path on BaseAddress is replaced, not added to. Only the action is escaped.
        return new UriBuilder(BaseAddress) { Path = $"/{route}", Query = $"action={Uri.EscapeDataString(action)}" }.Uri;
    }

    /// <summary>
    /// The two form fields the panel checks before it reads the action's own: the time the call was made,
    /// in seconds, and md5(time + md5(key)).
    /// </summary>
    public IEnumerable<KeyValuePair<string, string>> Sign(DateTimeOffset now)
    {
        // Whole seconds written with invariant digits. For a time of "1000", the token is
        // md5("1000" + md5(key)).
        string time = now.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);

        yield return new("request_time", time);
        yield return new("request_token", Md5Hex(time + _keyDigest));
    }

    /// <summary>The address only, so the key never shows up if a logger prints this.</summary>
    public override string ToString()
    {
        return $"AaPanelEndpoint {{ BaseAddress = {BaseAddress}, Key = *** }}";
    }

    /// <summary>The lowercase hex md5 aaPanel's signature is written in.</summary>
    internal static string Md5Hex(string text)
    {
        byte[] digest = MD5.HashData(Encoding.UTF8.GetBytes(text));

        // Convert.ToHexString writes uppercase hex, and the signature uses lowercase.
        return Convert.ToHexString(digest).ToLowerInvariant();
    }
}
