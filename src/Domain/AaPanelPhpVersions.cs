using System.Diagnostics.CodeAnalysis;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Domain;

/// <summary>
///     The spellings a PHP version code takes: two or three digits, with <c>00</c> standing
///     for a static site.
/// </summary>
internal static class AaPanelPhpVersions
{
    public const string Static = "00";

    private const string StaticWord = "Static";
    private const int MinLength = 2;
    private const int MaxLength = 3;

    public static bool IsCode([NotNullWhen(true)] string? code) =>
        code is not null
        && code.Length is >= MinLength and <= MaxLength
        && code.All(static character => char.IsAsciiDigit(character));

    /// <summary>
    ///     Reads a version code off a panel's listing, returning <c>null</c> for anything that
    ///     does not read as a code.
    /// </summary>
    public static string? FromListing(string? listed)
    {
        if (string.Equals(listed, StaticWord, StringComparison.OrdinalIgnoreCase))
        {
            return Static;
        }

        if (listed is null)
        {
            return null;
        }

        // The listing may spell the version with a dot; the code is the listing without it.
        var code = listed.Replace(".", string.Empty, StringComparison.Ordinal);

        return IsCode(code) ? code : null;
    }
}
