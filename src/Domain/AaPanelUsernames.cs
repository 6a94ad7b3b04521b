using System.Diagnostics.CodeAnalysis;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Domain;

/// <summary>
///     The letters this panel accepts as a site or FTP account name: ASCII letters,
///     digits, and underscore, between <see cref="MinLength" /> and <see cref="MaxLength" />
///     characters.
/// </summary>
internal static class AaPanelUsernames
{
    public const int MinLength = 3;
    public const int MaxLength = 32;

    public static bool IsValid([NotNullWhen(true)] string? username) =>
        username is not null
        && username.Length is >= MinLength and <= MaxLength
        && username.All(static character =>
            char.IsAsciiLetterOrDigit(character) || character is '_');
}
