using System.Diagnostics.CodeAnalysis;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Domain;

/// <summary>
///     The spellings this panel accepts as a password for a site, an FTP account or a
///     database: between <see cref="MinLength" /> and <see cref="MaxLength" /> printable
///     ASCII characters, without a space and without the characters the shell underneath
///     expands.
/// </summary>
internal static class AaPanelPasswords
{
    public const int MinLength = 6;

    /// <summary>
    ///     128, counted in characters.
    /// </summary>
    public const int MaxLength = 128;

    private const char FirstPrintable = '!';
    private const char LastPrintable = '~';

    /// <summary>
    ///     The characters the shell underneath expands: a dollar, a backquote and a backslash.
    /// </summary>
    private const string ShellExpanded = "$`\\";

    public static bool IsAccepted([NotNullWhen(true)] string? password) =>
        password is not null
        && password.Length is >= MinLength and <= MaxLength
        && password.All(character =>
            character is >= FirstPrintable and <= LastPrintable
            && !ShellExpanded.Contains(character));
}
