using System.Diagnostics.CodeAnalysis;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Domain;

/// <summary>
///     The letters this panel accepts as a client reference: ASCII letters, digits, hyphen,
///     dot and underscore, at most <see cref="MaxLength" /> characters.
/// </summary>
internal static class AaPanelClientReferences
{
    public const int MaxLength = 64;

    public static bool IsValid([NotNullWhen(true)] string? reference) =>
        !string.IsNullOrEmpty(reference)
        && reference.Length <= MaxLength
        && reference.All(static character =>
            char.IsAsciiLetterOrDigit(character)
            || character is '-' or '.' or '_');
}
