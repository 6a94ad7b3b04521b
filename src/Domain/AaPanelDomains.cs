namespace Renrelia.Hostpanel.Plugins.AaPanel.Domain;

/// <summary>
///     The letters this panel accepts as a domain name: at least two labels separated by dots,
///     each label of letters, digits and inner hyphens, and a top-level label of at least
///     <see cref="MinTopLevelLength" /> characters that ends in a letter.
/// </summary>
internal static class AaPanelDomains
{
    public const int MaxLength = 253;
    public const int MaxLabelLength = 63;
    public const int MinTopLevelLength = 2;
    private const char LabelSeparator = '.';

    public static bool IsValid(string domain)
    {
        if (string.IsNullOrEmpty(domain)
            || domain.Length > MaxLength
            || !domain.Contains(LabelSeparator))
        {
            return false;
        }

        var labels = domain.Split(LabelSeparator);
        foreach (var label in labels)
        {
            if (!IsValidLabel(label))
            {
                return false;
            }
        }

        var top = labels[^1];
        return top.Length >= MinTopLevelLength
               && char.IsAsciiLetter(top[^1]);
    }

    private static bool IsValidLabel(string label)
    {
        if (label.Length is > MaxLabelLength or 0
            || label[0] is '-'
            || label[^1] is '-')
        {
            return false;
        }

        return label.All(static character =>
            char.IsAsciiLetterOrDigit(character) || character is '-');
    }
}
