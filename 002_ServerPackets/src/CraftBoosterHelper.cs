/*
 * Recognises craft-booster items and derives their chance bonus from the item's Effect, capped at
 * 100.
 */
using System;

public static class CraftBoosterHelper
{
    public static bool IsCraftBooster(ItemInfo info)
    {
        return info != null && info.Type == ItemType.CraftBooster;
    }

    public static byte GetChanceBonus(ItemInfo info)
    {
        if (!IsCraftBooster(info))
            return 0;

        // For example, an Effect of 150 gives 100 and an Effect of 30 gives 30.
        return (byte)Math.Min(100, (int)info.Effect);
    }
}
