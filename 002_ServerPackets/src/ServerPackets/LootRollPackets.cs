/*
 * Serializes four server messages for item loot rolls. The first opens a roll with an optional
 * item, the dropper's name and a time limit. The second gives running rolled, passed and eligible
 * counts, the third gives the outcome, and the fourth a ranking summary. Each packet writes and
 * reads its fields in the same fixed order. The start packet is the only one with a part whose
 * length varies with whether it is present.
 */
using System;
using System.IO;

namespace ServerPackets
{
    public sealed class LootRollStart : Packet
    {
        public override short Index => (short)ServerPacketIds.LootRollStart;
        public int RollId;
        public UserItem Item;
        public string DroppedBy = "";
        public int SecondsTotal;

        protected override void ReadPacket(BinaryReader reader)
        {
            RollId = reader.ReadInt32();
            // The item sits between RollId and DroppedBy behind a flag that says whether there is one,
            // so the number of bytes it consumes fixes where DroppedBy starts.
            Item = reader.ReadBoolean() ? new UserItem(reader, int.MaxValue, int.MaxValue) : null;
            DroppedBy = reader.ReadString();
            SecondsTotal = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(RollId);
            // A false flag with nothing after it stands for a null Item, so the reader goes
            // straight to DroppedBy.
            writer.Write(Item != null);
            Item?.Save(writer);
            writer.Write(DroppedBy ?? "");
            writer.Write(SecondsTotal);
        }
    }

    public sealed class LootRollUpdate : Packet
    {
        public override short Index => (short)ServerPacketIds.LootRollUpdate;
        /// <summary>
        /// The three counts are independent Int32 values, and nothing here checks that RolledCount
        /// plus PassedCount stays within EligibleCount.
        /// </summary>
        public int RollId;
        public int RolledCount;
        public int PassedCount;
        public int EligibleCount;

        protected override void ReadPacket(BinaryReader reader)
        {
            RollId = reader.ReadInt32();
            RolledCount = reader.ReadInt32();
            PassedCount = reader.ReadInt32();
            EligibleCount = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(RollId);
            writer.Write(RolledCount);
            writer.Write(PassedCount);
            writer.Write(EligibleCount);
        }
    }

    public sealed class LootRollResult : Packet
    {
        public override short Index => (short)ServerPacketIds.LootRollResult;
        public int RollId;
        public string ItemName = "";
        public string WinnerName = "";
        /// <summary>
        /// Holds -1 until it is read or assigned.
        /// </summary>
        public int WinnerRoll = -1;
        public bool Awarded;
        public string Message = "";

        protected override void ReadPacket(BinaryReader reader)
        {
            RollId = reader.ReadInt32();
            ItemName = reader.ReadString();
            WinnerName = reader.ReadString();
            WinnerRoll = reader.ReadInt32();
            Awarded = reader.ReadBoolean();
            Message = reader.ReadString();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(RollId);
            // Null strings go out as empty, since BinaryWriter.Write rejects null.
            writer.Write(ItemName ?? "");
            writer.Write(WinnerName ?? "");
            writer.Write(WinnerRoll);
            writer.Write(Awarded);
            writer.Write(Message ?? "");
        }
    }

    public sealed class LiveGroupRollRankings : Packet
    {
        public override short Index => (short)ServerPacketIds.LiveGroupRollRankings;
        public bool Active;
        public int TotalRolls;
        public string Summary = "";

        protected override void ReadPacket(BinaryReader reader)
        {
            // Reads one Boolean byte, an Int32 and a length-prefixed string, mirroring
            // WritePacket.
            Active = reader.ReadBoolean();
            TotalRolls = reader.ReadInt32();
            Summary = reader.ReadString();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Active);
            writer.Write(TotalRolls);
            writer.Write(Summary ?? "");
        }
    }
}
