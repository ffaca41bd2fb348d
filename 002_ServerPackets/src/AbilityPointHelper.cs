/// <summary>
/// Maps a numeric stat code from 0 to 31 onto one field of an AbilityPoints record, so callers can
/// read, raise, lower or label an invested stat by number instead of by field name. All four
/// methods share one code order: the same number selects the same stat in GetInvested, Increment,
/// Decrement and GetName. Decrement depends on GetInvested to refuse lowering a stat that has
/// nothing left in it. A code outside 0 to 31 falls through every switch to a sentinel: -1, false
/// or "Unknown".
/// </summary>
public static class AbilityPointHelper
{
    /// <summary>
    /// Returns the points currently put into one stat. A null record gives 0, but an unknown code
    /// gives -1, so a caller can tell an out-of-range code apart from an empty record.
    /// </summary>
    public static int GetInvested(AbilityPoints points, int stat)
    {
        if (points == null)
            return 0;

        // This case order is the contract shared by all four switches in the class. A new stat
        // needs the same code added to each of them, or the stat's read, change and label will
        // disagree.
        switch (stat)
        {
            case 0: return points.Health;
            case 1: return points.Mana;
            case 2: return points.AC;
            case 3: return points.MAC;
            case 4: return points.DC;
            case 5: return points.MC;
            case 6: return points.SC;
            case 7: return points.CritRate;
            case 8: return points.CritDamage;
            case 9: return points.AttackSpeed;
            case 10: return points.Accuracy;
            case 11: return points.Agility;
            case 12: return points.Luck;
            case 13: return points.BagWeight;
            case 14: return points.ArmourWeight;
            case 15: return points.HandWeight;
            case 16: return points.MagicResistance;
            case 17: return points.PoisonResistance;
            case 18: return points.HealthRecovery;
            case 19: return points.ManaRecovery;
            case 20: return points.PoisonRecovery;
            case 21: return points.Holy;
            case 22: return points.Frost;
            case 23: return points.Poison;
            case 24: return points.Ice;
            case 25: return points.Fire;
            case 26: return points.Force;
            case 27: return points.MinAC;
            case 28: return points.MinMAC;
            case 29: return points.MinDC;
            case 30: return points.MinMC;
            case 31: return points.MinSC;
        }

        // Decrement treats this -1 as "nothing to remove", because -1 is not greater than 0.
        return -1;
    }

    /// <summary>
    /// Adds one point to the chosen stat, with no upper limit checked here. For example, stat 12
    /// raises Luck from 3 to 4 and returns true. Stat 40 changes nothing and returns false.
    /// </summary>
    public static bool Increment(AbilityPoints points, int stat)
    {
        if (points == null)
            return false;

        switch (stat)
        {
            case 0: points.Health++; return true;
            case 1: points.Mana++; return true;
            case 2: points.AC++; return true;
            case 3: points.MAC++; return true;
            case 4: points.DC++; return true;
            case 5: points.MC++; return true;
            case 6: points.SC++; return true;
            case 7: points.CritRate++; return true;
            case 8: points.CritDamage++; return true;
            case 9: points.AttackSpeed++; return true;
            case 10: points.Accuracy++; return true;
            case 11: points.Agility++; return true;
            case 12: points.Luck++; return true;
            case 13: points.BagWeight++; return true;
            case 14: points.ArmourWeight++; return true;
            case 15: points.HandWeight++; return true;
            case 16: points.MagicResistance++; return true;
            case 17: points.PoisonResistance++; return true;
            case 18: points.HealthRecovery++; return true;
            case 19: points.ManaRecovery++; return true;
            case 20: points.PoisonRecovery++; return true;
            case 21: points.Holy++; return true;
            case 22: points.Frost++; return true;
            case 23: points.Poison++; return true;
            case 24: points.Ice++; return true;
            case 25: points.Fire++; return true;
            case 26: points.Force++; return true;
            case 27: points.MinAC++; return true;
            case 28: points.MinMAC++; return true;
            case 29: points.MinDC++; return true;
            case 30: points.MinMC++; return true;
            case 31: points.MinSC++; return true;
        }

        // Reached only by a code outside 0 to 31, and no field has been touched.
        return false;
    }

    public static bool Decrement(AbilityPoints points, int stat)
    {
        // This guard runs before the switch, so a stat at 0 is never pushed negative. An unknown
        // code also stops here, because GetInvested gives -1 for it. For example, Luck at 1
        // becomes 0 and returns true, and a second call returns false.
        if (points == null || GetInvested(points, stat) <= 0)
            return false;

        switch (stat)
        {
            case 0: points.Health--; return true;
            case 1: points.Mana--; return true;
            case 2: points.AC--; return true;
            case 3: points.MAC--; return true;
            case 4: points.DC--; return true;
            case 5: points.MC--; return true;
            case 6: points.SC--; return true;
            case 7: points.CritRate--; return true;
            case 8: points.CritDamage--; return true;
            case 9: points.AttackSpeed--; return true;
            case 10: points.Accuracy--; return true;
            case 11: points.Agility--; return true;
            case 12: points.Luck--; return true;
            case 13: points.BagWeight--; return true;
            case 14: points.ArmourWeight--; return true;
            case 15: points.HandWeight--; return true;
            case 16: points.MagicResistance--; return true;
            case 17: points.PoisonResistance--; return true;
            case 18: points.HealthRecovery--; return true;
            case 19: points.ManaRecovery--; return true;
            case 20: points.PoisonRecovery--; return true;
            case 21: points.Holy--; return true;
            case 22: points.Frost--; return true;
            case 23: points.Poison--; return true;
            case 24: points.Ice--; return true;
            case 25: points.Fire--; return true;
            case 26: points.Force--; return true;
            case 27: points.MinAC--; return true;
            case 28: points.MinMAC--; return true;
            case 29: points.MinDC--; return true;
            case 30: points.MinMC--; return true;
            case 31: points.MinSC--; return true;
        }

        return false;
    }

    /// <summary>
    /// Gives a display label for a stat code and needs no record. Codes 2 to 6 get a "Max" prefix
    /// that their field names lack. Codes 27 to 31 carry "Min", matching their fields.
    /// </summary>
    public static string GetName(int stat)
    {
        switch (stat)
        {
            case 0: return "Health";
            case 1: return "Mana";
            case 2: return "Max AC";
            case 3: return "Max MAC";
            case 4: return "Max DC";
            case 5: return "Max MC";
            case 6: return "Max SC";
            case 7: return "Critical Rate";
            case 8: return "Critical Damage";
            case 9: return "Attack Speed";
            case 10: return "Accuracy";
            case 11: return "Agility";
            case 12: return "Luck";
            case 13: return "Bag Weight";
            case 14: return "Armour Weight";
            case 15: return "Hand Weight";
            case 16: return "Magic Resist";
            case 17: return "Poison Resist";
            case 18: return "Health Recovery";
            case 19: return "Mana Recovery";
            case 20: return "Poison Recovery";
            case 21: return "Holy";
            case 22: return "Frost";
            case 23: return "Poison Attack";
            case 24: return "Ice";
            case 25: return "Fire";
            case 26: return "Force";
            case 27: return "Min AC";
            case 28: return "Min MAC";
            case 29: return "Min DC";
            case 30: return "Min MC";
            case 31: return "Min SC";
        }

        // This label is returned for any code that has no field in the other three methods.
        return "Unknown";
    }
}
