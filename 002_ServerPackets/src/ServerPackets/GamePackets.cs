using System.IO;

namespace ServerPackets
{
    /// <summary>
    /// The player's own character, sent when the game starts.
    /// </summary>
    public sealed class UserInformation : Packet
    {
        public override short Index => (short)ServerPacketIds.UserInformation;

        public uint ObjectID;
        public string Name = string.Empty;
        public ushort Level;
        public MirClass Class;
        public MirGender Gender;
        public uint Gold;

        protected override void ReadPacket(BinaryReader reader)
        {
            ObjectID = reader.ReadUInt32();
            Name = reader.ReadString();
            Level = reader.ReadUInt16();
            Class = (MirClass)reader.ReadByte();
            Gender = (MirGender)reader.ReadByte();
            Gold = reader.ReadUInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(ObjectID);
            writer.Write(Name ?? string.Empty);
            writer.Write(Level);
            writer.Write((byte)Class);
            writer.Write((byte)Gender);
            writer.Write(Gold);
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
