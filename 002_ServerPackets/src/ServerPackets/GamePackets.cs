/*
 * Defines four server-to-client packets. Each one writes its public fields with a BinaryWriter and
 * reads them back with a BinaryReader in exactly the same order, because the stream carries no
 * field names or tags. Each class gives Index its ServerPacketIds value. UserInformation carries
 * the player's starting character, with nested ClientMagic and InspectViewData records that load
 * from and save to the same stream themselves. MapInformation, Chat and ChestOpening are short
 * fixed sequences. String fields are written as empty when null, so the reading side never gets a
 * null back.
 */
using System.IO;

namespace ServerPackets
{
    /// <summary>
    /// The player's own character, sent when the game starts.
    /// </summary>
    public sealed class UserInformation : Packet
    {
        /// <summary>
        /// The id this packet type is tagged with, taken from ServerPacketIds and narrowed to
        /// short.
        /// </summary>
        public override short Index => (short)ServerPacketIds.UserInformation;

        public uint ObjectID;
        public string Name = string.Empty;
        public ushort Level;
        public MirClass Class;
        public MirGender Gender;
        public uint Gold;
        public byte Hair, WingEffect;
        public string GuildName = string.Empty, GuildRankName = string.Empty;
        public bool UltimateSlotUnlocked;
        public List<ClientMagic> Magics = new List<ClientMagic>();
        public Shared.InspectViewData Stats = new Shared.InspectViewData();
        public bool AutoPot, AutoMelee, AutoRt;
        public int HpPercent, HpDelay, MpPercent, MpDelay, RtDelay;

        /// <summary>
        /// Fields are read in exactly the order WritePacket writes them. Moving or adding a field
        /// on one side only shifts every later read and garbles the rest of the packet.
        /// </summary>
        protected override void ReadPacket(BinaryReader reader)
        {
            ObjectID = reader.ReadUInt32();
            Name = reader.ReadString();
            Level = reader.ReadUInt16();
            // Class and Gender travel as one byte each and are cast back without a range check, so
            // an unknown byte becomes an enum value with no named member.
            Class = (MirClass)reader.ReadByte();
            Gender = (MirGender)reader.ReadByte();
            Gold = reader.ReadUInt32();
            Hair = reader.ReadByte();
            WingEffect = reader.ReadByte();
            GuildName = reader.ReadString();
            GuildRankName = reader.ReadString();
            UltimateSlotUnlocked = reader.ReadBoolean();
            // The list is replaced rather than appended to, so reading into a reused instance
            // drops earlier spells. The Int32 count comes first, and a count of zero or less
            // leaves the list empty.
            Magics = new List<ClientMagic>();
            for (int i = reader.ReadInt32(); i > 0; i--)
                Magics.Add(new ClientMagic(reader));
            Stats = new Shared.InspectViewData(reader);
            AutoPot = reader.ReadBoolean();
            AutoMelee = reader.ReadBoolean();
            AutoRt = reader.ReadBoolean();
            HpPercent = reader.ReadInt32();
            HpDelay = reader.ReadInt32();
            MpPercent = reader.ReadInt32();
            MpDelay = reader.ReadInt32();
            RtDelay = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(ObjectID);
            // BinaryWriter.Write(string) rejects null, so a null name goes out as an empty
            // length-prefixed string.
            writer.Write(Name ?? string.Empty);
            writer.Write(Level);
            writer.Write((byte)Class);
            writer.Write((byte)Gender);
            writer.Write(Gold);
            writer.Write(Hair);
            writer.Write(WingEffect);
            writer.Write(GuildName ?? string.Empty);
            writer.Write(GuildRankName ?? string.Empty);
            writer.Write(UltimateSlotUnlocked);
            // The count is written before the entries so ReadPacket knows how many ClientMagic
            // records to consume.
            writer.Write(Magics.Count);
            foreach (ClientMagic magic in Magics)
                magic.Save(writer);
            Stats.Save(writer);
            writer.Write(AutoPot);
            writer.Write(AutoMelee);
            writer.Write(AutoRt);
            writer.Write(HpPercent);
            writer.Write(HpDelay);
            writer.Write(MpPercent);
            writer.Write(MpDelay);
            writer.Write(RtDelay);
        }
    }

    public sealed class MapInformation : Packet
    {
        public override short Index => (short)ServerPacketIds.MapInformation;

        public int MapIndex;
        public string Title = string.Empty;

        protected override void ReadPacket(BinaryReader reader)
        {
            MapIndex = reader.ReadInt32();
            Title = reader.ReadString();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(MapIndex);
            writer.Write(Title ?? string.Empty);
        }
    }

    public sealed class Chat : Packet
    {
        public override short Index => (short)ServerPacketIds.Chat;

        public string Message = string.Empty;
        public ChatType Type;

        protected override void ReadPacket(BinaryReader reader)
        {
            Message = reader.ReadString();
            // ChatType is sent as a single byte and cast back unchecked, so only values 0–255
            // survive the round trip.
            Type = (ChatType)reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Message ?? string.Empty);
            writer.Write((byte)Type);
        }
    }

    /// <summary>
    /// Starts the opening countdown of a chest: Time is its length in milliseconds.
    /// </summary>
    public sealed class ChestOpening : Packet
    {
        public override short Index => (short)ServerPacketIds.ChestOpening;

        public long Time;
        public uint ChestID;

        protected override void ReadPacket(BinaryReader reader)
        {
            // Time is an Int64 and ChestID a UInt32, 12 bytes in all.
            Time = reader.ReadInt64();
            ChestID = reader.ReadUInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Time);
            writer.Write(ChestID);
        }
    }
}
