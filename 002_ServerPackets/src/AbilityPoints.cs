/*
 * Holds a set of ushort stat values and moves them over a binary stream. The reader constructor
 * fills them in a fixed wire order that depends on a format version, and Save writes the same
 * order back. Fields added in later versions come last on the wire, so an older stream stops
 * before them and those fields stay zero.
 */
using System.IO;
using C = ClientPackets;

/// <summary>
/// Wire order comes from the constructor and Save, not from the field declarations: the Min values
/// are declared after SC but travel last.
/// </summary>
public class AbilityPoints
{
    //Stats
    public ushort Health, Mana, AC, MAC, DC, MC, SC,
        // 195
        MinAC, MinMAC, MinDC, MinMC, MinSC,
        CritRate, CritDamage, AttackSpeed, Accuracy, Agility, Luck, BagWeight, ArmourWeight, HandWeight, MagicResistance, PoisonResistance, HealthRecovery, ManaRecovery, PoisonRecovery, 
        Holy, Frost, Poison, Ice, Fire, Force;

    public AbilityPoints() { }

    // Client
    public AbilityPoints(BinaryReader reader, int version = int.MaxValue)
    {
        // With the default version of int.MaxValue, all 32 values are read.
        Health = reader.ReadUInt16();
        Mana = reader.ReadUInt16();
        AC = reader.ReadUInt16();
        MAC = reader.ReadUInt16();
        DC = reader.ReadUInt16();
        MC = reader.ReadUInt16();
        SC = reader.ReadUInt16();
        CritRate = reader.ReadUInt16();
        CritDamage = reader.ReadUInt16();
        AttackSpeed = reader.ReadUInt16();
        Accuracy = reader.ReadUInt16();
        Agility = reader.ReadUInt16();
        Luck = reader.ReadUInt16();
        BagWeight = reader.ReadUInt16();
        ArmourWeight = reader.ReadUInt16();
        HandWeight = reader.ReadUInt16();
        MagicResistance = reader.ReadUInt16();
        PoisonResistance = reader.ReadUInt16();
        HealthRecovery = reader.ReadUInt16();
        ManaRecovery = reader.ReadUInt16();
        PoisonRecovery = reader.ReadUInt16();
        Holy = reader.ReadUInt16();
        Frost = reader.ReadUInt16();
        Poison = reader.ReadUInt16();
        // Versions up to 139 stop after Poison. For example, version 150 reads 27 values and
        // leaves the five Min fields at zero.
        if (version > 139)
        {
            Ice = reader.ReadUInt16();
            Fire = reader.ReadUInt16();
            Force = reader.ReadUInt16();
        }

        // Only versions above 195 carry the Min fields.
        if (version > 195)
        {
            MinAC = reader.ReadUInt16();
            MinMAC = reader.ReadUInt16();
            MinDC = reader.ReadUInt16();
            MinMC = reader.ReadUInt16();
            MinSC = reader.ReadUInt16();
        }
    }

    /// <summary>
    /// Writes all 32 values (64 bytes) with no version check, so the output matches reading with a
    /// version above 195.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        writer.Write(Health);
        writer.Write(Mana);
        writer.Write(AC);
        writer.Write(MAC);
        writer.Write(DC);
        writer.Write(MC);
        writer.Write(SC);
        writer.Write(CritRate);
        writer.Write(CritDamage);
        writer.Write(AttackSpeed);
        writer.Write(Accuracy);
        writer.Write(Agility);
        writer.Write(Luck);
        writer.Write(BagWeight);
        writer.Write(ArmourWeight);
        writer.Write(HandWeight);
        writer.Write(MagicResistance);
        writer.Write(PoisonResistance);
        writer.Write(HealthRecovery);
        writer.Write(ManaRecovery);
        writer.Write(PoisonRecovery);
        writer.Write(Holy);
        writer.Write(Frost);
        writer.Write(Poison);
        writer.Write(Ice);
        writer.Write(Fire);
        writer.Write(Force);
        writer.Write(MinAC);
        writer.Write(MinMAC);
        writer.Write(MinDC);
        writer.Write(MinMC);
        writer.Write(MinSC);
    }
}
