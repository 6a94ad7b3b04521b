namespace Renrelia.Hostpanel.Plugins.AaPanel.Domain;

/// <summary>
/// The external reference a hosting account is kept under: the FTP account's own name and the domain its
/// website is filed under, joined by one character neither half of them can spend.
/// </summary>
/// <param name="Username">The FTP account's name.</param>
/// <param name="Domain">The name of the website the account is filed under, lower-cased.</param>
internal sealed record AaPanelAccountRef(string Username, string Domain)
{
    private const char Separator = '@';

    /// <summary>Both halves, in the one fixed order the reference is held in.</summary>
    public string Text => $"{Username}{Separator}{Domain}";

    /// <summary>A reference to record, with its domain lower-cased.</summary>
    public static AaPanelAccountRef Create(string username, string domain)
    {
        return new AaPanelAccountRef(username, domain.ToLowerInvariant());
    }

    /// <summary>
    /// Reads a reference back, or says it is not one this plugin wrote: both halves are checked again
    /// before it is accepted.
    /// </summary>
    public static AaPanelAccountRef? TryParse(string? text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return null;
        }

        int separator = text.IndexOf(Separator, StringComparison.Ordinal);

        // Exactly one '@' is required, so "a@b@c" and text with no '@' are both rejected.
        if (separator < 0 || separator != text.LastIndexOf(Separator))
        {
            return null;
        }

        string username = text[..separator];
        string domain = text[(separator + 1)..];

        // The domain is checked as written and only then lower-cased, so a parsed reference always
        // holds a lower-case domain.
        return AaPanelUsernames.IsValid(username) && AaPanelDomains.IsValid(domain) ? Create(username, domain) : null;
    }
}
