using Hostpanel.Sdk.Plugins.Enums;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Domain;

/// <summary>
///     The sentences this panel answers a refused operation with. A refusal arrives as an
///     ordinary answer, not as something gone wrong: the operation reached the panel, the
///     panel read it, and declined.
/// </summary>
internal static class AaPanelRefusals
{
    public const string SiteMissing = "Specified site does NOT exist";
    private const string FtpUserTakenStart = "User [";
    private const string FtpUserTakenEnd = "] exists!";
    private const string SystemPathStart = "Please do not set the website root directory to the system main directory";

    private static readonly Dictionary<string, PanelRefusalReason> Sentences =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["Requested PHP version does NOT exist!"] = PanelRefusalReason.UnsupportedPhpVersion,
            ["PHP version cannot be empty"] = PanelRefusalReason.UnsupportedPhpVersion,
            ["The site you tried to add already exists!"] = PanelRefusalReason.DomainTaken,
            ["The domain you tried to add already exists!"] = PanelRefusalReason.DomainTaken,
            ["Format of primary domain is incorrect"] = PanelRefusalReason.DomainTaken,
            ["Primary domain cannot be wildcard DNS record"] = PanelRefusalReason.DomainTaken,
            ["Username cannot contain spaces"] = PanelRefusalReason.InvalidUsername,
            ["Username is illegal, special characters are NOT allowed!"] = PanelRefusalReason.InvalidUsername,
            ["Username is illegal, cannot be less than 3 characters!"] = PanelRefusalReason.InvalidUsername,
            ["Password must be at least [6] characters"] = PanelRefusalReason.WeakPassword,
            ["Please install the Pure-FTPd service in the software store first."] =
                PanelRefusalReason.CommandFailed,
            ["System critical directory cannot be used as site directory"] =
                PanelRefusalReason.CommandFailed,
            ["System critical directory cannot be used as FTP directory!"] =
                PanelRefusalReason.CommandFailed,
            ["Failed to add, write configuraton ERROR!"] = PanelRefusalReason.CommandFailed,
        };

    /// <summary>
    ///     The reason a sentence carries, or <c>null</c> for one this client cannot classify.
    /// </summary>
    public static PanelRefusalReason? Classify(string? sentence)
    {
        var trimmed = sentence?.Trim();
        if (string.IsNullOrEmpty(trimmed))
        {
            return null;
        }

        if (Sentences.TryGetValue(trimmed, out var reason))
        {
            return reason;
        }

        if (trimmed.StartsWith(FtpUserTakenStart, StringComparison.OrdinalIgnoreCase)
            && trimmed.EndsWith(FtpUserTakenEnd, StringComparison.OrdinalIgnoreCase))
        {
            return PanelRefusalReason.InvalidUsername;
        }

        return trimmed.StartsWith(SystemPathStart, StringComparison.OrdinalIgnoreCase)
            ? PanelRefusalReason.CommandFailed
            : null;
    }

    /// <summary>
    ///     Whether the panel says the site does not exist at all.
    /// </summary>
    public static bool IsSiteMissing(string? sentence) =>
        string.Equals(sentence?.Trim(), SiteMissing, StringComparison.OrdinalIgnoreCase);
}
