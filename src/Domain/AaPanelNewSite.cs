namespace Renrelia.Hostpanel.Plugins.AaPanel.Domain;

/// <summary>
///     Everything that <c>site/add</c> is given together, including the site's FTP account,
///     which is named after the account's username.
/// </summary>
internal sealed record AaPanelNewSite(
    string Domain,
    string Path,
    string PhpVersion,
    string Note,
    string FtpUsername,
    string FtpPassword)
{
    public static AaPanelNewSite For(
        AaPanelAccountRef reference,
        string phpVersion,
        string note,
        string password) =>
        new(
            reference.Domain,
            "/www/wwwroot/" + reference.Domain,
            phpVersion,
            note,
            reference.Username,
            password);

    public override string ToString() =>
        $"AaPanelNewSite {{ Domain = {Domain}, PhpVersion = {PhpVersion}, FtpUsername = {FtpUsername}, FtpPassword = *** }}";
}
