/*
 * Client requests for NPC pages, shopping, crafting, the wardrobe and the codex. Each class pairs
 * a ReadPacket and a WritePacket that handle the same fields in the same order.
 * Packet.GetPacketBytes frames what WritePacket writes, and Packet.ReceivePacket hands the body to
 * ReadPacket and throws if bytes remain. So a field added on one side must be added on the other
 * at the same position. Strings and arrays are written with null turned into empty, so they read
 * back non-null.
 */
using System.IO;

namespace ClientPackets
{
    /// <summary>
    /// Asks the NPC for one of its pages by its key, such as [@BUY].
    /// </summary>
    public sealed class CallNPC : Packet
    {
        public override short Index => (short)ClientPacketIds.CallNPC;

        public uint ObjectID;
        /// <summary>
        /// This is non-null after a read. A null set by the sender is written as an empty string,
        /// because BinaryWriter.Write(string) throws on null.
        /// </summary>
        public string Key = string.Empty;

        protected override void ReadPacket(BinaryReader reader)
        {
            ObjectID = reader.ReadUInt32();
            Key = reader.ReadString();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(ObjectID);
            writer.Write(Key ?? string.Empty);
        }
    }

    /// <summary>
    /// Buys Count of the goods row whose UniqueID is in ItemIndex.
    /// </summary>
    public sealed class BuyItem : Packet
    {
        public override short Index => (short)ClientPacketIds.BuyItem;

        public ulong ItemIndex;
        public uint Count;
        public PanelType Type;

        protected override void ReadPacket(BinaryReader reader)
        {
            ItemIndex = reader.ReadUInt64();
            Count = reader.ReadUInt32();
            // PanelType is byte-backed, so the panel travels as a single byte.
            Type = (PanelType)reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            // The body is 8 + 4 + 1 = 13 bytes, so with the six-byte header the whole frame is 19
            // bytes.
            writer.Write(ItemIndex);
            writer.Write(Count);
            writer.Write((byte)Type);
        }
    }

    public sealed class SellItem : Packet
    {
        public override short Index => (short)ClientPacketIds.SellItem;

        public ulong UniqueID;
        public uint Count;

        protected override void ReadPacket(BinaryReader reader)
        {
            UniqueID = reader.ReadUInt64();
            Count = reader.ReadUInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(UniqueID);
            writer.Write(Count);
        }
    }

    /// <summary>
    /// Crafts a recipe from the items in the given inventory (Slots) and craft bag (CraftSlots) slots.
    /// </summary>
    public sealed class CraftItem : Packet
    {
        public override short Index => (short)ClientPacketIds.CraftItem;

        public ulong UniqueID;
        public int ItemIndex;
        public uint Count;
        /// <summary>
        /// Both default to empty, so a packet built without slots still writes a count of 0 for
        /// each list.
        /// </summary>
        public int[] Slots = new int[0];
        public int[] CraftSlots = new int[0];
        public int BoostSlot;

        protected override void ReadPacket(BinaryReader reader)
        {
            UniqueID = reader.ReadUInt64();
            ItemIndex = reader.ReadInt32();
            Count = reader.ReadUInt32();
            // Each list is an Int32 count followed by that many Int32 slots. A negative count
            // makes the array allocation throw OverflowException.
            Slots = new int[reader.ReadInt32()];
            for (int i = 0; i < Slots.Length; i++) Slots[i] = reader.ReadInt32();
            CraftSlots = new int[reader.ReadInt32()];
            for (int i = 0; i < CraftSlots.Length; i++) CraftSlots[i] = reader.ReadInt32();
            // BoostSlot comes after both lists, so its position in the body depends on the two
            // counts before it.
            BoostSlot = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(UniqueID);
            writer.Write(ItemIndex);
            writer.Write(Count);
            // A null array is written as count 0 with no entries, so it reads back as an empty
            // array. For example, Slots {3, 7} writes 2, 3, 7.
            writer.Write(Slots?.Length ?? 0);
            foreach (int slot in Slots ?? new int[0]) writer.Write(slot);
            writer.Write(CraftSlots?.Length ?? 0);
            foreach (int slot in CraftSlots ?? new int[0]) writer.Write(slot);
            writer.Write(BoostSlot);
        }
    }

    /// <summary>
    /// Shows the item ItemIndex in a wardrobe slot; -1 clears it.
    /// </summary>
    public sealed class EquipWardrobe : Packet
    {
        public override short Index => (short)ClientPacketIds.EquipWardrobe;

        public WardrobeCategory Slot;
        public int ItemIndex;

        protected override void ReadPacket(BinaryReader reader)
        {
            // Slot goes as one byte ahead of the Int32 ItemIndex, so a -1 travels as four 0xFF
            // bytes.
            Slot = (WardrobeCategory)reader.ReadByte();
            ItemIndex = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write((byte)Slot);
            writer.Write(ItemIndex);
        }
    }

    public sealed class RequestCodexInfos : Packet
    {
        public override short Index => (short)ClientPacketIds.RequestCodexInfos;

        public string Category = string.Empty;

        protected override void ReadPacket(BinaryReader reader)
        {
            Category = reader.ReadString();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            // A null category is sent as an empty string, so the reading side gets a string rather
            // than null.
            writer.Write(Category ?? string.Empty);
        }
    }

    /// <summary>
    /// Deposits the inventory item in slot From on a codex entry.
    /// </summary>
    public sealed class DepositCodexItem : Packet
    {
        public override short Index => (short)ClientPacketIds.DepositCodexItem;

        public int CodexIndex;
        public int From;

        protected override void ReadPacket(BinaryReader reader)
        {
            CodexIndex = reader.ReadInt32();
            From = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(CodexIndex);
            writer.Write(From);
        }
    }

    public sealed class CodexClaim : Packet
    {
        public override short Index => (short)ClientPacketIds.CodexClaim;

        public int CodexIndex;

        protected override void ReadPacket(BinaryReader reader)
        {
            CodexIndex = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(CodexIndex);
        }
    }

    /// <summary>
    /// There is no body: the frame is just the six bytes of length and id, and the packet type
    /// alone is the request.
    /// </summary>
    public sealed class AutoFillCodex : Packet
    {
        public override short Index => (short)ClientPacketIds.AutoFillCodex;

        protected override void ReadPacket(BinaryReader reader)
        {
        }

        protected override void WritePacket(BinaryWriter writer)
        {
        }
    }
}
