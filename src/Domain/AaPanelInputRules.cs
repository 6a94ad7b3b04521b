using System.Diagnostics.CodeAnalysis;

namespace Renrelia.Hostpanel.Plugins.AaPanel.Domain;

/// <summary>
///     The spellings this client refuses to send: an empty value, whitespace at either end,
///     a control character, the noncharacters U+FFFE and U+FFFF, and a surrogate that is not
///     part of a pair.
/// </summary>
internal static class AaPanelInputRules
{
    private const char NonCharacterFffe = '\uFFFE';
    private const char NonCharacterFfff = '\uFFFF';

    public static bool IsSendable([NotNullWhen(true)] string? value)
    {
        if (string.IsNullOrEmpty(value)
            || char.IsWhiteSpace(value[0])
            || char.IsWhiteSpace(value[^1]))
        {
            return false;
        }

        for (var index = 0; index < value.Length; index++)
        {
            var character = value[index];

            if (char.IsControl(character)
                || character is NonCharacterFffe or NonCharacterFfff)
            {
                return false;
            }

            if (char.IsHighSurrogate(character))
            {
                if (index + 1 >= value.Length || !char.IsLowSurrogate(value[index + 1]))
                {
                    return false;
                }

                index++;
            }
            else if (char.IsLowSurrogate(character))
            {
                return false;
            }
        }

        return true;
    }
}
