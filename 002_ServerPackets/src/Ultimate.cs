/*
 * Defines the data for a three-path, four-tier talent system and its binary form. The restriction
 * and slot records are flat, with constructor and Save mirroring each other field for field. The
 * progress class takes a format version, with 203 dividing per-path tier arrays from a legacy
 * seven-rank layout folded into four tiers. The helper maps a path to the matching tier array so
 * unlock checks and updates share one lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;

public sealed class UltimateTierRestriction
{
    public byte MinPlayerLevel;
    public byte MinBaseLevel;
    public int RequiredFlagIndex = -1;
    public bool RequiredFlagValue = true;
    public string FailMessage = string.Empty;

    public UltimateTierRestriction() { }

    public UltimateTierRestriction(BinaryReader reader)
    {
        MinPlayerLevel = reader.ReadByte();
        MinBaseLevel = reader.ReadByte();
        RequiredFlagIndex = reader.ReadInt32();
        RequiredFlagValue = reader.ReadBoolean();
        FailMessage = reader.ReadString();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(MinPlayerLevel);
        writer.Write(MinBaseLevel);
        writer.Write(RequiredFlagIndex);
        writer.Write(RequiredFlagValue);
        // A null message is written as an empty string, so it reads back as empty rather than
        // null.
        writer.Write(FailMessage ?? string.Empty);
    }
}

public sealed class UltimateTalentSlotInfo
{
    public byte Path;
    public byte Tier;
    public bool Unlocked;
    public bool PathEnabled;
    public byte PointCost;
    public byte TalentId;
    public string Name = string.Empty;
    public string Description = string.Empty;
    public string RestrictReason = string.Empty;
    public bool CanUnlock;
    public bool CanActivate;
    public string ActivateBlockReason = string.Empty;

    public UltimateTalentSlotInfo() { }

    public UltimateTalentSlotInfo(BinaryReader reader)
    {
        Path = reader.ReadByte();
        Tier = reader.ReadByte();
        Unlocked = reader.ReadBoolean();
        PathEnabled = reader.ReadBoolean();
        PointCost = reader.ReadByte();
        TalentId = reader.ReadByte();
        Name = reader.ReadString();
        Description = reader.ReadString();
        RestrictReason = reader.ReadString();
        CanUnlock = reader.ReadBoolean();
        CanActivate = reader.ReadBoolean();
        ActivateBlockReason = reader.ReadString();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(Path);
        writer.Write(Tier);
        writer.Write(Unlocked);
        writer.Write(PathEnabled);
        writer.Write(PointCost);
        writer.Write(TalentId);
        // Null text fields go out as empty strings, which keeps the stream readable by the
        // constructor's ReadString calls.
        writer.Write(Name ?? string.Empty);
        writer.Write(Description ?? string.Empty);
        writer.Write(RestrictReason ?? string.Empty);
        writer.Write(CanUnlock);
        writer.Write(CanActivate);
        writer.Write(ActivateBlockReason ?? string.Empty);
    }
}

public static class UltimateTalentHelper
{
    public const int TiersPerPath = 4;
    public const int PathsCount = 3;
    public const byte DefaultBaseLevel = 1;

    public static bool IsValidPath(UltimatePath path)
    {
        // Only these three enum values count as valid; any other value, including one cast from an
        // unexpected byte, is rejected.
        return path == UltimatePath.Rampage || path == UltimatePath.Protection || path == UltimatePath.ComingSoon;
    }

    public static byte[] GetTiers(UltimateTalentProgress prog, UltimatePath path)
    {
        // Returns the progress object's own array, so writing into the result changes the progress
        // directly; unknown paths give null.
        switch (path)
        {
            case UltimatePath.Rampage:
                return prog.RampageTiers;
            case UltimatePath.Protection:
                return prog.ProtectionTiers;
            case UltimatePath.ComingSoon:
                return prog.ComingSoonTiers;
            default:
                return null;
        }
    }

    public static bool IsTierUnlocked(UltimateTalentProgress prog, UltimatePath path, int tier)
    {
        var arr = GetTiers(prog, path);
        // A tier counts as unlocked when its byte is nonzero. For example, tier 4 or tier -1
        // returns false, because with four tiers only indexes 0 to 3 exist.
        return arr != null && tier >= 0 && tier < arr.Length && arr[tier] > 0;
    }

    public static void SetTierUnlocked(UltimateTalentProgress prog, UltimatePath path, int tier)
    {
        var arr = GetTiers(prog, path);
        // Invalid paths or tier indexes are ignored rather than reported; a valid call stores 1 in
        // place.
        if (arr == null || tier < 0 || tier >= arr.Length) return;
        arr[tier] = 1;
    }

    public static bool PathHasAnyUnlock(UltimateTalentProgress prog, UltimatePath path)
    {
        var arr = GetTiers(prog, path);
        if (arr == null) return false;
        for (int i = 0; i < arr.Length; i++)
        {
            if (arr[i] > 0) return true;
        }
        return false;
    }
}

public sealed class UltimateTalentProgress
{
    public int UltimateMasteryExp;
    public byte BaseLevel = UltimateTalentHelper.DefaultBaseLevel;
    public int SoulPoints;
    public int TotalSoulPointsEarned;
    public byte[] ProtectionTiers = new byte[UltimateTalentHelper.TiersPerPath];
    public byte[] RampageTiers = new byte[UltimateTalentHelper.TiersPerPath];
    public byte[] ComingSoonTiers = new byte[UltimateTalentHelper.TiersPerPath];
    public UltimatePath ActivePath;
    public DateTime LastPathChangeTime = DateTime.MinValue;
    public DateTime LastFreePathChangeWeek = DateTime.MinValue;
    public DateTime ActivePathSince = DateTime.MinValue;
    public int PathSwitchCountInWindow;
    public DateTime PathSwitchWindowStart = DateTime.MinValue;
    public bool UseCustomPulseColour;
    public int CustomPulseColourArgb;
    public HashSet<byte> AnnouncedT3Paths = new HashSet<byte>();

    public UltimateTalentProgress() { }

    public UltimateTalentProgress(BinaryReader reader, int version)
    {
        UltimateMasteryExp = reader.ReadInt32();
        BaseLevel = reader.ReadByte();
        SoulPoints = reader.ReadInt32();

        // Version 203 and later store the lifetime total. Older data seeds it from the current
        // balance clamped at zero, so -5 gives 0 and 40 gives 40.
        if (version >= 203)
        {
            TotalSoulPointsEarned = reader.ReadInt32();
        }
        else
        {
            TotalSoulPointsEarned = Math.Max(0, SoulPoints);
        }

        ActivePath = (UltimatePath)reader.ReadByte();

        if (version >= 203)
        {
            // Current layout: each array is a 32-bit count followed by that many tier bytes.
            ReadTierArray(reader, ProtectionTiers);
            ReadTierArray(reader, RampageTiers);
            ReadTierArray(reader, ComingSoonTiers);
        }
        else
        {
            // The legacy layout has only two paths, each stored as a count plus rank bytes that
            // are folded into four tiers; the third path starts all zero.
            MigrateLegacyRanks(reader.ReadInt32(), reader, ProtectionTiers);
            MigrateLegacyRanks(reader.ReadInt32(), reader, RampageTiers);
            ComingSoonTiers = new byte[UltimateTalentHelper.TiersPerPath];
        }

        // Timestamps are stored as DateTime.ToBinary values, which FromBinary turns back into
        // dates with their Kind.
        LastPathChangeTime = DateTime.FromBinary(reader.ReadInt64());
        LastFreePathChangeWeek = DateTime.FromBinary(reader.ReadInt64());
        ActivePathSince = DateTime.FromBinary(reader.ReadInt64());
        PathSwitchCountInWindow = reader.ReadInt32();
        PathSwitchWindowStart = DateTime.FromBinary(reader.ReadInt64());
        UseCustomPulseColour = reader.ReadBoolean();
        CustomPulseColourArgb = reader.ReadInt32();

        // Announced paths are stored as a count and then one byte each; duplicates collapse into
        // the set.
        int ann = reader.ReadInt32();
        AnnouncedT3Paths = new HashSet<byte>();
        for (int i = 0; i < ann; i++)
        {
            AnnouncedT3Paths.Add(reader.ReadByte());
        }
    }

    private static void ReadTierArray(BinaryReader reader, byte[] target)
    {
        int count = reader.ReadInt32();
        // Fills at most the target's four slots; slots past the stored count keep their current
        // values.
        for (int i = 0; i < count && i < target.Length; i++)
        {
            target[i] = reader.ReadByte();
        }
    }

    private static void MigrateLegacyRanks(int count, BinaryReader reader, byte[] tiers)
    {
        byte[] legacy = new byte[UltimateTalentHelper.TiersPerPath];
        // Seven legacy ranks fold into four tiers: rank 0 to tier 0, ranks 1 and 2 to tier 1,
        // ranks 3 and 4 to tier 2, ranks 5 and 6 to tier 3, and ranks sharing a tier keep the
        // larger value. For example, ranks 2,0,3,1,0,5,4 give tiers 2,3,1,5.
        for (int j = 0; j < count && j < 7; j++)
        {
            var value = reader.ReadByte();

            if (j == 0)
            {
                legacy[0] = value;
            }
            else if (j <= 2)
            {
                legacy[1] = Math.Max(legacy[1], value);
            }
            else if (j <= 4)
            {
                legacy[2] = Math.Max(legacy[2], value);
            }
            else
            {
                legacy[3] = Math.Max(legacy[3], value);
            }
        }

        Array.Copy(legacy, tiers, UltimateTalentHelper.TiersPerPath);
    }

    /// <summary>
    /// Mirrors the reading constructor for the same version value, so data should be read back with
    /// the version it was saved under.
    /// </summary>
    public void Save(BinaryWriter writer, int version)
    {
        writer.Write(UltimateMasteryExp);
        writer.Write(BaseLevel);
        writer.Write(SoulPoints);

        if (version >= 203)
        {
            writer.Write(TotalSoulPointsEarned);
        }

        writer.Write((byte)ActivePath);

        if (version >= 203)
        {
            WriteTierArray(writer, ProtectionTiers);
            WriteTierArray(writer, RampageTiers);
            WriteTierArray(writer, ComingSoonTiers);
        }
        else
        {
            // Legacy output has no lifetime total and no third path, so reading it back resets
            // ComingSoonTiers and re-seeds the total from SoulPoints.
            WriteLegacyRanks(writer, ProtectionTiers);
            WriteLegacyRanks(writer, RampageTiers);
        }

        writer.Write(LastPathChangeTime.ToBinary());
        writer.Write(LastFreePathChangeWeek.ToBinary());
        writer.Write(ActivePathSince.ToBinary());
        writer.Write(PathSwitchCountInWindow);
        writer.Write(PathSwitchWindowStart.ToBinary());
        writer.Write(UseCustomPulseColour);
        writer.Write(CustomPulseColourArgb);
        // Byte order follows HashSet enumeration and may vary, but the set reads back the same.
        writer.Write(AnnouncedT3Paths.Count);
        foreach (var p in AnnouncedT3Paths)
        {
            writer.Write(p);
        }
    }

    /// <summary>
    /// The count 7 is an int literal, so it is written as four bytes, matching the ReadInt32 the
    /// constructor uses before migrating.
    /// </summary>
    private static void WriteLegacyRanks(BinaryWriter writer, byte[] tiers)
    {
        // Each tier goes to the first legacy rank that folds into it, so MigrateLegacyRanks
        // restores the same four tiers.
        writer.Write(7);
        writer.Write(tiers[0]);
        writer.Write(tiers[1]);
        writer.Write((byte)0);
        writer.Write(tiers[2]);
        writer.Write((byte)0);
        writer.Write(tiers[3]);
        writer.Write((byte)0);
    }

    private static void WriteTierArray(BinaryWriter writer, byte[] tiers)
    {
        // The length goes out as a 32-bit count ahead of the bytes, the shape ReadTierArray
        // expects.
        writer.Write(tiers.Length);
        for (int i = 0; i < tiers.Length; i++)
        {
            writer.Write(tiers[i]);
        }
    }

    public bool HasTalent(UltimatePath path, int tier)
    {
        return UltimateTalentHelper.IsTierUnlocked(this, path, tier);
    }
}
