/*
 * Server packets for achievements, rankings, mastery progress, safe-zone state and the ultimate
 * talent system. Each writes its fields with a BinaryWriter and reads them back in the same order.
 * Lists go out as an Int32 count followed by that many entries, and each nested record saves and
 * loads itself. The ReadPacket methods that fill lists add to the lists made by the field
 * initializers instead of replacing them, so each instance is meant to be read once.
 */
using System.Collections.Generic;
using System.IO;

namespace ServerPackets
{
    /// <summary>
    /// Every achievement and the player's value for each: Values[Index - 1] is the progress, -1 once
    /// claimed. Points is the player's achievement point total.
    /// </summary>
    public sealed class AchievementInfos : Packet
    {
        public override short Index => (short)ServerPacketIds.AchievementInfos;

        public List<AchievementInfo> Achievements = new List<AchievementInfo>();
        public List<int> Values = new List<int>();
        public int Points;

        /// <summary>
        /// Achievements and Values are read as two separately counted lists. The code pairs them
        /// only through the index rule, never by checking that the two counts agree.
        /// </summary>
        protected override void ReadPacket(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                Achievements.Add(new AchievementInfo(reader));
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                Values.Add(reader.ReadInt32());
            Points = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            // Each count is taken from the live list, so it always matches the entries written
            // after it.
            writer.Write(Achievements.Count);
            foreach (AchievementInfo info in Achievements)
                info.Save(writer);
            writer.Write(Values.Count);
            foreach (int value in Values)
                writer.Write(value);
            writer.Write(Points);
        }
    }

    /// <summary>
    /// The reply to a claim: the achievement is now claimed and Points is the new total.
    /// </summary>
    public sealed class AchievementClaimed : Packet
    {
        public override short Index => (short)ServerPacketIds.AchievementClaimed;

        /// <summary>
        /// Two Int32s, eight bytes in all, read back in the order written.
        /// </summary>
        public int AchievementIndex;
        public int Points;

        protected override void ReadPacket(BinaryReader reader)
        {
            AchievementIndex = reader.ReadInt32();
            Points = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(AchievementIndex);
            writer.Write(Points);
        }
    }

    public sealed class AchievementRanking : Packet
    {
        public override short Index => (short)ServerPacketIds.AchievementRanking;

        public List<AchievementRankCharacterInfo> Ranks = new List<AchievementRankCharacterInfo>();

        protected override void ReadPacket(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            // The count is read once, then one AchievementRankCharacterInfo per step; zero or a
            // negative count yields no ranks.
            for (int i = 0; i < count; i++)
                Ranks.Add(new AchievementRankCharacterInfo(reader));
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Ranks.Count);
            foreach (AchievementRankCharacterInfo rank in Ranks)
                rank.Save(writer);
        }
    }

    /// <summary>
    /// The player's saved mastery ranks and mastery level.
    /// </summary>
    public sealed class ParagonStats : Packet
    {
        public override short Index => (short)ServerPacketIds.ParagonStats;

        public ParagonRanks Ranks = new ParagonRanks();
        public ushort AbilityLevel;

        protected override void ReadPacket(BinaryReader reader)
        {
            // ParagonRanks consumes its own bytes from the stream, so AbilityLevel is read only
            // after all of them. ParagonRanks' reading constructor and its Save must stay in step.
            Ranks = new ParagonRanks(reader);
            AbilityLevel = reader.ReadUInt16();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            Ranks.Save(writer);
            writer.Write(AbilityLevel);
        }
    }

    /// <summary>
    /// Where experience goes: 0 normal, anything else mastery.
    /// </summary>
    public sealed class ExperienceSwitch : Packet
    {
        public override short Index => (short)ServerPacketIds.ExperienceSwitch;

        /// <summary>
        /// One raw byte; this packet does not restrict it to 0 or 1.
        /// </summary>
        public byte Switch;

        protected override void ReadPacket(BinaryReader reader)
        {
            Switch = reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Switch);
        }
    }

    public sealed class SafeZone : Packet
    {
        public override short Index => (short)ServerPacketIds.SafeZone;

        public bool InSafeZone;

        protected override void ReadPacket(BinaryReader reader)
        {
            InSafeZone = reader.ReadBoolean();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(InSafeZone);
        }
    }

    /// <summary>
    /// The whole ultimate talent state. ActivePath is an UltimatePath value (0 none); PulseColourMode 0
    /// means the server sets the pulse colour.
    /// </summary>
    public sealed class UltimateTalentUpdate : Packet
    {
        public override short Index => (short)ServerPacketIds.UltimateTalentUpdate;

        public List<UltimateTalentSlotInfo> Slots = new List<UltimateTalentSlotInfo>();
        public int SoulPoints;
        public byte ActivePath;
        public bool PathChangeFreeThisWeek;
        public uint PathChangeGoldCost;
        public byte PulseColourMode;
        /// <summary>
        /// Sent as an Int32 whatever PulseColourMode holds, so the layout never changes with the
        /// mode.
        /// </summary>
        public int ResolvedPulseColourArgb;
        public float ExpPercent;
        public bool UltimateUnlocked;
        public string UltimateUnlockHint = string.Empty;

        /// <summary>
        /// Slots come first as a counted list, then nine scalar fields in a fixed order. ExpPercent
        /// is a 4-byte float and the hint a length-prefixed string.
        /// </summary>
        protected override void ReadPacket(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                Slots.Add(new UltimateTalentSlotInfo(reader));
            SoulPoints = reader.ReadInt32();
            ActivePath = reader.ReadByte();
            PathChangeFreeThisWeek = reader.ReadBoolean();
            PathChangeGoldCost = reader.ReadUInt32();
            PulseColourMode = reader.ReadByte();
            ResolvedPulseColourArgb = reader.ReadInt32();
            ExpPercent = reader.ReadSingle();
            UltimateUnlocked = reader.ReadBoolean();
            UltimateUnlockHint = reader.ReadString();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Slots.Count);
            foreach (UltimateTalentSlotInfo slot in Slots)
                slot.Save(writer);
            writer.Write(SoulPoints);
            writer.Write(ActivePath);
            writer.Write(PathChangeFreeThisWeek);
            writer.Write(PathChangeGoldCost);
            writer.Write(PulseColourMode);
            writer.Write(ResolvedPulseColourArgb);
            writer.Write(ExpPercent);
            writer.Write(UltimateUnlocked);
            // A null hint is sent as an empty string because BinaryWriter rejects null strings.
            writer.Write(UltimateUnlockHint ?? string.Empty);
        }
    }
}
