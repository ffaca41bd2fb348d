using System.Text;

/// <summary>
/// Helpers the client and server share.
/// </summary>
public static class Functions
{
    /// <summary>
    /// "TimePlayed" gives "Time Played". With preserveAcronyms a run of capitals stays together:
    /// "PKPoints" gives "PK Points" rather than "P K Points".
    /// </summary>
    public static string AddSpacesToSentence(this string text, bool preserveAcronyms = false)
    {
        if (string.IsNullOrWhiteSpace(text)) return string.Empty;

        StringBuilder result = new StringBuilder(text.Length * 2);
        result.Append(text[0]);
        for (int i = 1; i < text.Length; i++)
        {
            if (char.IsUpper(text[i]) && text[i - 1] != ' ' &&
                (!preserveAcronyms || !char.IsUpper(text[i - 1]) || i + 1 < text.Length && char.IsLower(text[i + 1])))
                result.Append(' ');
            result.Append(text[i]);
        }
        return result.ToString();
    }

    // The item type a wardrobe category shows.
    public static ItemType ItemTypeByWardrobeCategory(WardrobeCategory category)
    {
        switch (category)
        {
            case WardrobeCategory.Weapon: return ItemType.Weapon;
            case WardrobeCategory.Helmet: return ItemType.Helmet;
            default: return ItemType.Armour;
        }
    }
}
