using System.Text;

/// <summary>
/// Helpers the client and server share.
/// </summary>
public static class Functions
{
    /// <summary>
    /// The variant of an item that a character of this level and class sees. The item list holds no
    /// class or level variants (ItemInfo carries no such data), so every item is its own.
    /// </summary>
    public static ItemInfo GetRealItem(ItemInfo origin, ushort level, MirClass job, List<ItemInfo> itemList)
    {
        return origin;
    }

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

    /// <summary>
    /// 93784000 ms gives "1d 2h 3m 4s"; leading zero units are left out ("5m 0s").
    /// </summary>
    public static string PrintTimeSpanFromMilliSeconds(double milliseconds)
    {
        TimeSpan time = TimeSpan.FromMilliseconds(milliseconds);
        if (time.TotalDays >= 1) return $"{(int)time.TotalDays}d {time.Hours}h {time.Minutes}m {time.Seconds}s";
        if (time.TotalHours >= 1) return $"{time.Hours}h {time.Minutes}m {time.Seconds}s";
        if (time.TotalMinutes >= 1) return $"{time.Minutes}m {time.Seconds}s";
        return $"{time.Seconds}s";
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
