/*
 * Server packets about characters: the full inspect result, confirmation of a spell's auto-cast
 * switch, and a cast notice. Each ReadPacket takes fields in exactly the order its WritePacket
 * writes them, because Packet.ReceivePacket throws when body bytes are left unread. PlayerInspect
 * nests other serializers, UserInventory for the equipment and InspectViewData for the stats. So
 * its body stays readable only while those readers and writers also match each other.
 */
using System.IO;
using Shared;

namespace ServerPackets
{
    /// <summary>
    /// The server's answer to Inspect: the player's look, equipment (by EquipmentSlot), wardrobe item
    /// indexes (0 weapon, 1 armour, 2 helmet; 0 = none) and, when shared, the stats.
    /// </summary>
    public sealed class PlayerInspect : Packet
    {
        public override short Index => (short)ServerPacketIds.PlayerInspect;

        public uint ObjectID;
        public string Name = string.Empty, GuildName = string.Empty, GuildRank = string.Empty, LoverName = string.Empty;
        public MirClass Class;
        public MirGender Gender;
        public byte Hair;
        public ushort Level;
        public bool AllowObserve;
        public UserItem[] Equipment = new UserItem[0];
        public int[] WardrobeItems = new int[0];
        public InspectViewData ViewData = new InspectViewData();

        protected override void ReadPacket(BinaryReader reader)
        {
            ObjectID = reader.ReadUInt32();
            Name = reader.ReadString();
            GuildName = reader.ReadString();
            GuildRank = reader.ReadString();
            LoverName = reader.ReadString();
            Class = (MirClass)reader.ReadByte();
            Gender = (MirGender)reader.ReadByte();
            Hair = reader.ReadByte();
            Level = reader.ReadUInt16();
            AllowObserve = reader.ReadBoolean();
            // Equipment is read and written by UserInventory, so its layout is whatever ReadItems
            // and WriteItems agree on.
            Equipment = UserInventory.ReadItems(reader);
            // This is an Int32 count followed by that many Int32 indexes. A negative count makes
            // the allocation throw OverflowException.
            WardrobeItems = new int[reader.ReadInt32()];
            for (int i = 0; i < WardrobeItems.Length; i++)
                WardrobeItems[i] = reader.ReadInt32();
            // The stats come last; they are read by InspectViewData's reader constructor and
            // written by its Save.
            ViewData = new InspectViewData(reader);
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(ObjectID);
            writer.Write(Name ?? string.Empty);
            writer.Write(GuildName ?? string.Empty);
            writer.Write(GuildRank ?? string.Empty);
            writer.Write(LoverName ?? string.Empty);
            writer.Write((byte)Class);
            writer.Write((byte)Gender);
            writer.Write(Hair);
            writer.Write(Level);
            writer.Write(AllowObserve);
            UserInventory.WriteItems(writer, Equipment);
            // Unlike the strings, WardrobeItems and ViewData get no null guard, so both must be
            // set before writing. For example, {0, 12, 0} writes 3, 0, 12, 0: no weapon, armour
            // item 12, and no helmet.
            writer.Write(WardrobeItems.Length);
            foreach (int index in WardrobeItems)
                writer.Write(index);
            ViewData.Save(writer);
        }
    }

    /// <summary>
    /// The server confirms that a spell's automatic casting was switched on or off.
    /// </summary>
    public sealed class SpellToggle : Packet
    {
        public override short Index => (short)ServerPacketIds.SpellToggle;

        public Spell Spell;
        public bool CanUse;

        protected override void ReadPacket(BinaryReader reader)
        {
            // Spell travels as one byte and is cast back to the enum on read.
            Spell = (Spell)reader.ReadByte();
            CanUse = reader.ReadBoolean();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write((byte)Spell);
            writer.Write(CanUse);
        }
    }

    /// <summary>
    /// The player cast a spell that now cools down.
    /// </summary>
    public sealed class MagicCast : Packet
    {
        public override short Index => (short)ServerPacketIds.MagicCast;

        public Spell Spell;

        protected override void ReadPacket(BinaryReader reader)
        {
            Spell = (Spell)reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write((byte)Spell);
        }
    }
}
