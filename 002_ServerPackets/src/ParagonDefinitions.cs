/*
 * Stores and describes a character's paragon stat ranks. ParagonRanks keeps one ushort rank per
 * stat, indexed by the stat's integer value, and reads and writes them as a count followed by the
 * values. ParagonHelper supplies the fixed stat list, the grouping of stats into four tabs,
 * display names and percent flags. It also splits earned points across tabs. StatCount sizes every
 * rank and default array, so it has to agree with the number of entries in Stats.
 */
using System;
using System.Linq;

public sealed class ParagonRanks
{
    /// <summary>
    /// Each index is a ParagonStat's integer value, and each value is that stat's rank.
    /// </summary>
    public ushort[] Ranks = new ushort[ParagonHelper.StatCount];

    public ParagonRanks()
    {
    }

    /// <summary>
    /// The stored count may differ from StatCount. Extra values are still read, so the stream stays
    /// aligned, but they are discarded. Stats missing from the stream stay at 0.
    /// </summary>
    public ParagonRanks(System.IO.BinaryReader reader)
    {
        int count = reader.ReadInt32();
        Ranks = new ushort[ParagonHelper.StatCount];
        for (int i = 0; i < count; i++)
        {
            var value = reader.ReadUInt16();
            if (i < Ranks.Length)
            {
                Ranks[i] = value;
            }
        }
    }

    public void Save(System.IO.BinaryWriter writer)
    {
        // The length is written first so the reading constructor knows how many ushorts follow.
        writer.Write(Ranks.Length);
        for (int i = 0; i < Ranks.Length; i++)
        {
            writer.Write(Ranks[i]);
        }
    }

    public ushort Get(ParagonStat stat)
    {
        int index = (int)stat;
        // A stat outside the array reads as rank 0 instead of throwing.
        if (index < 0 || index >= Ranks.Length) return 0;
        return Ranks[index];
    }

    public void Set(ParagonStat stat, ushort value)
    {
        int index = (int)stat;
        // A stat outside the array is silently ignored.
        if (index < 0 || index >= Ranks.Length) return;
        Ranks[index] = value;
    }

    public ParagonRanks Clone()
    {
        // ToArray gives the clone its own array, so changing the clone's ranks leaves this
        // instance untouched.
        return new ParagonRanks { Ranks = Ranks.ToArray() };
    }
}

public static class ParagonHelper
{
    /// <summary>
    /// The order here lists stats by tab, matching TabStats and the ranges that GetTab checks.
    /// </summary>
    public static readonly ParagonStat[] Stats = new[]
    {
        ParagonStat.AttackSpeed,
        ParagonStat.CriticalChance,
        ParagonStat.CriticalDamage,
        ParagonStat.Luck,
        ParagonStat.PveDamagePercent,
        ParagonStat.PvpDamagePercent,
        ParagonStat.Holy,
        ParagonStat.Ice,
        ParagonStat.Fire,
        ParagonStat.Force,
        ParagonStat.HealthPercent,
        ParagonStat.PhysicalDefensePercent,
        ParagonStat.MagicalDefensePercent,
        ParagonStat.HealthRecovery,
        ParagonStat.Freezing,
        ParagonStat.Poisoning,
        ParagonStat.MagicResistance,
        ParagonStat.PoisonResistance,
        ParagonStat.ReflectChance,
    };

    /// <summary>
    /// One array per tab, in the same stat order as Stats. Together the tabs hold 4, 6, 4 and 5
    /// stats, 19 in all.
    /// </summary>
    public static readonly ParagonStat[][] TabStats = new[]
    {
        new[] { ParagonStat.AttackSpeed, ParagonStat.CriticalChance, ParagonStat.CriticalDamage, ParagonStat.Luck },
        new[] { ParagonStat.PveDamagePercent, ParagonStat.PvpDamagePercent, ParagonStat.Holy, ParagonStat.Ice, ParagonStat.Fire, ParagonStat.Force },
        new[] { ParagonStat.HealthPercent, ParagonStat.PhysicalDefensePercent, ParagonStat.MagicalDefensePercent, ParagonStat.HealthRecovery },
        new[] { ParagonStat.Freezing, ParagonStat.Poisoning, ParagonStat.MagicResistance, ParagonStat.PoisonResistance, ParagonStat.ReflectChance },
    };

    public const int TabCount = 4;
    public const int StatCount = 19;

    public static ParagonTab GetTab(ParagonStat stat)
    {
        // Compares underlying enum values, so a stat lands in the right tab only if ParagonStat's
        // values follow the order of Stats. Each check catches everything up to the last stat of a
        // tab.
        if (stat <= ParagonStat.Luck) return ParagonTab.Discipline;
        if (stat <= ParagonStat.Force) return ParagonTab.Elements;
        if (stat <= ParagonStat.HealthRecovery) return ParagonTab.Endurance;
        return ParagonTab.Technique;
    }

    public static string GetTabName(ParagonTab tab)
    {
        return tab switch
        {
            ParagonTab.Discipline => "Discipline",
            ParagonTab.Elements => "Elements",
            ParagonTab.Endurance => "Endurance",
            ParagonTab.Technique => "Technique",
            _ => "Unknown"
        };
    }

    public static string GetStatName(ParagonStat stat)
    {
        return stat switch
        {
            ParagonStat.AttackSpeed => "Attack Speed",
            ParagonStat.CriticalChance => "Critical Chance",
            ParagonStat.CriticalDamage => "Critical Damage",
            ParagonStat.Luck => "Luck",
            ParagonStat.PveDamagePercent => "PvE Damage",
            ParagonStat.PvpDamagePercent => "PvP Damage",
            ParagonStat.Holy => "Holy",
            ParagonStat.Ice => "Ice",
            ParagonStat.Fire => "Fire",
            ParagonStat.Force => "Force",
            ParagonStat.HealthPercent => "Health",
            ParagonStat.PhysicalDefensePercent => "Physical Defense",
            ParagonStat.MagicalDefensePercent => "Magical Defense",
            ParagonStat.HealthRecovery => "Health Recovery",
            ParagonStat.Freezing => "Freezing",
            ParagonStat.Poisoning => "Poisoning",
            ParagonStat.MagicResistance => "Magic Resistance",
            ParagonStat.PoisonResistance => "Poison Resistance",
            ParagonStat.ReflectChance => "Reflect Chance",
            _ => "Unknown"
        };
    }

    /// <summary>
    /// The enum member's name is used directly as the configuration key, so renaming a member
    /// changes its key.
    /// </summary>
    public static string GetConfigKey(ParagonStat stat) => stat.ToString();

    public static bool IsPercent(ParagonStat stat)
    {
        return stat == ParagonStat.PveDamagePercent
            || stat == ParagonStat.PvpDamagePercent
            || stat == ParagonStat.HealthPercent
            || stat == ParagonStat.PhysicalDefensePercent
            || stat == ParagonStat.MagicalDefensePercent
            || stat == ParagonStat.ReflectChance;
    }

    /// <summary>
    /// Each ability level above 1 earns one point, and the points are dealt round-robin across the
    /// four tabs. For example, at level 10 there are 9 points, which gives 2 per tab with a
    /// remainder of 1, so a tab with index 0 gets 3 and the others get 2. Level 0 or 1 gives 0
    /// points.
    /// </summary>
    public static int GetTotalPointsForTab(ushort abilityLevel, ParagonTab tab)
    {
        int totalPoints = Math.Max(0, abilityLevel - 1);
        int tabIndex = (int)tab;
        int basePoints = totalPoints / TabCount;
        int remainder = totalPoints % TabCount;
        return basePoints + (tabIndex < remainder ? 1 : 0);
    }

    /// <summary>
    /// Builds a per-stat array of StatCount entries, each set to the given value.
    /// </summary>
    public static ushort[] CreateUShortDefaults(ushort value)
    {
        var result = new ushort[StatCount];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = value;
        }
        return result;
    }

    public static float[] CreateFloatDefaults(float value)
    {
        var result = new float[StatCount];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = value;
        }
        return result;
    }
}
