/*
 * Carries one character's stat snapshot for an inspect view and moves it across a binary stream.
 * The reader constructor and Save handle the same fields in the same order and widths, so adding,
 * removing or retyping a field means changing both in step, including ParagonRanks, whose own read
 * and save fall mid-sequence. The record ends with a count-prefixed list of 64-bit statistics. The
 * parameterless constructor leaves numeric fields at zero, with a new ParagonRanks and an empty
 * Statistics array.
 */
using System.Collections.Generic;
using System.IO;

namespace Shared;

public sealed class InspectViewData
{
    /// <summary>
    /// Read and written like every other field; neither direction skips the stat fields when it is
    /// false.
    /// </summary>
    public bool StatsIncluded;
    public uint HP, MaxHP, MP, MaxMP;
    public ushort MinAC, MaxAC, MinMAC, MaxMAC, MinDC, MaxDC, MinMC, MaxMC, MinSC, MaxSC;
    public byte Accuracy, Agility, CriticalRate, CriticalDamage;
    /// <summary>
    /// Signed bytes, so these two can hold negative values; they are read with ReadSByte and
    /// written through the sbyte overload.
    /// </summary>
    public sbyte ASpeed, Luck;
    public byte MagicResist, PoisonResist, HealthRecovery, SpellRecovery;
    public byte PoisonRecovery, Holy, Freezing, PoisonAttack, Ice, Fire, Force, Resilience, HpDrainRate, Reflect;
    public float ExpRateOffset, DropRateOffset, GoldRateOffset;
    public ushort CurrentBagWeight, MaxBagWeight, CurrentWearWeight, MaxWearWeight, CurrentHandWeight, MaxHandWeight;
    public ushort Level;
    public long Experience, MaxExperience;
    public ushort AbilityLevel;
    public long AbilityExperience, MaxAbilityExperience;
    public uint AbilityPoints;
    public ParagonRanks ParagonStats = new();
    public byte UltimateActivePath, UltimateBaseLevel;
    /// <summary>
    /// Starts empty rather than null, so Save on a default-built instance writes a count of zero
    /// instead of throwing on Length.
    /// </summary>
    public ulong[] Statistics = new ulong[0];

    public InspectViewData()
    {
    }

    /// <summary>
    /// Reads the fields in exactly the order Save writes them; a stream that ends early makes
    /// BinaryReader throw EndOfStreamException partway through.
    /// </summary>
    public InspectViewData(BinaryReader reader)
    {
        StatsIncluded = reader.ReadBoolean();
        HP = reader.ReadUInt32();
        MaxHP = reader.ReadUInt32();
        MP = reader.ReadUInt32();
        MaxMP = reader.ReadUInt32();
        MinAC = reader.ReadUInt16();
        MaxAC = reader.ReadUInt16();
        MinMAC = reader.ReadUInt16();
        MaxMAC = reader.ReadUInt16();
        MinDC = reader.ReadUInt16();
        MaxDC = reader.ReadUInt16();
        MinMC = reader.ReadUInt16();
        MaxMC = reader.ReadUInt16();
        MinSC = reader.ReadUInt16();
        MaxSC = reader.ReadUInt16();
        Accuracy = reader.ReadByte();
        Agility = reader.ReadByte();
        CriticalRate = reader.ReadByte();
        CriticalDamage = reader.ReadByte();
        ASpeed = reader.ReadSByte();
        Luck = reader.ReadSByte();
        MagicResist = reader.ReadByte();
        PoisonResist = reader.ReadByte();
        HealthRecovery = reader.ReadByte();
        SpellRecovery = reader.ReadByte();
        PoisonRecovery = reader.ReadByte();
        Holy = reader.ReadByte();
        Freezing = reader.ReadByte();
        PoisonAttack = reader.ReadByte();
        Ice = reader.ReadByte();
        Fire = reader.ReadByte();
        Force = reader.ReadByte();
        Resilience = reader.ReadByte();
        HpDrainRate = reader.ReadByte();
        Reflect = reader.ReadByte();
        ExpRateOffset = reader.ReadSingle();
        DropRateOffset = reader.ReadSingle();
        GoldRateOffset = reader.ReadSingle();
        CurrentBagWeight = reader.ReadUInt16();
        MaxBagWeight = reader.ReadUInt16();
        CurrentWearWeight = reader.ReadUInt16();
        MaxWearWeight = reader.ReadUInt16();
        CurrentHandWeight = reader.ReadUInt16();
        MaxHandWeight = reader.ReadUInt16();
        Level = reader.ReadUInt16();
        Experience = reader.ReadInt64();
        MaxExperience = reader.ReadInt64();
        AbilityLevel = reader.ReadUInt16();
        AbilityExperience = reader.ReadInt64();
        MaxAbilityExperience = reader.ReadInt64();
        AbilityPoints = reader.ReadUInt32();
        // ParagonRanks consumes its own bytes here, so its reader and Save must stay matched for
        // the fields after it to line up.
        ParagonStats = new ParagonRanks(reader);
        UltimateActivePath = reader.ReadByte();
        UltimateBaseLevel = reader.ReadByte();
        int count = reader.ReadInt32();
        // A negative count is always rejected. On a seekable stream the count must also fit in the
        // remaining bytes at eight per value: with 20 bytes left, 20 / 8 is 2 by integer division,
        // so a count of 3 fails.
        bool canSeek = reader.BaseStream.CanSeek;
        if (count < 0 || (canSeek && count > (reader.BaseStream.Length - reader.BaseStream.Position) / sizeof(ulong)))
            throw new InvalidDataException("Invalid statistics count.");
        // Capacity is preset only when the count has been bounded by the stream length; otherwise
        // it starts at zero and grows as values arrive, and a short stream fails on a read.
        List<ulong> statistics = new(canSeek ? count : 0);
        for (int index = 0; index < count; index++)
        {
            statistics.Add(reader.ReadUInt64());
        }
        Statistics = statistics.ToArray();
    }

    /// <summary>
    /// Each Write overload is picked by the field's declared type, giving widths that match the
    /// reads: 4 bytes for uint and float, 2 for ushort, 8 for long.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        writer.Write(StatsIncluded);
        writer.Write(HP);
        writer.Write(MaxHP);
        writer.Write(MP);
        writer.Write(MaxMP);
        writer.Write(MinAC);
        writer.Write(MaxAC);
        writer.Write(MinMAC);
        writer.Write(MaxMAC);
        writer.Write(MinDC);
        writer.Write(MaxDC);
        writer.Write(MinMC);
        writer.Write(MaxMC);
        writer.Write(MinSC);
        writer.Write(MaxSC);
        writer.Write(Accuracy);
        writer.Write(Agility);
        writer.Write(CriticalRate);
        writer.Write(CriticalDamage);
        writer.Write(ASpeed);
        writer.Write(Luck);
        writer.Write(MagicResist);
        writer.Write(PoisonResist);
        writer.Write(HealthRecovery);
        writer.Write(SpellRecovery);
        writer.Write(PoisonRecovery);
        writer.Write(Holy);
        writer.Write(Freezing);
        writer.Write(PoisonAttack);
        writer.Write(Ice);
        writer.Write(Fire);
        writer.Write(Force);
        writer.Write(Resilience);
        writer.Write(HpDrainRate);
        writer.Write(Reflect);
        writer.Write(ExpRateOffset);
        writer.Write(DropRateOffset);
        writer.Write(GoldRateOffset);
        writer.Write(CurrentBagWeight);
        writer.Write(MaxBagWeight);
        writer.Write(CurrentWearWeight);
        writer.Write(MaxWearWeight);
        writer.Write(CurrentHandWeight);
        writer.Write(MaxHandWeight);
        writer.Write(Level);
        writer.Write(Experience);
        writer.Write(MaxExperience);
        writer.Write(AbilityLevel);
        writer.Write(AbilityExperience);
        writer.Write(MaxAbilityExperience);
        writer.Write(AbilityPoints);
        ParagonStats.Save(writer);
        writer.Write(UltimateActivePath);
        writer.Write(UltimateBaseLevel);
        // The length goes out as a 32-bit int to match ReadInt32 on the reading side.
        writer.Write(Statistics.Length);
        for (int index = 0; index < Statistics.Length; index++)
        {
            writer.Write(Statistics[index]);
        }
    }
}
