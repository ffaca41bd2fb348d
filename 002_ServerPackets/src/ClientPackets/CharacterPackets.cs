/*
 * Client-to-server packets for character actions: spell key bindings, ability points, inspecting,
 * friends, observing, auto options and mail. Each sealed class returns its ClientPacketIds value
 * from Index, and its ReadPacket mirrors its WritePacket field by field, so bytes are read in
 * exactly the order they were written. Strings use BinaryWriter's length-prefixed format, and a
 * null string is sent as an empty one.
 */
using System.IO;

namespace ClientPackets
{
    /// <summary>
    /// Binds a spell to a key code (1-12 F1-F12, 13-24 Ctrl+F1-F12); 0 clears the binding.
    /// </summary>
    public sealed class MagicKey : Packet
    {
        public override short Index => (short)ClientPacketIds.MagicKey;

        public Spell Spell;
        public byte Key;

        protected override void ReadPacket(BinaryReader reader)
        {
            // Spell travels as one byte, so only enum values 0-255 survive the round trip. Key
            // follows it.
            Spell = (Spell)reader.ReadByte();
            Key = reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write((byte)Spell);
            writer.Write(Key);
        }
    }

    /// <summary>
    /// The body is a single four-byte int.
    /// </summary>
    public sealed class SpendAbilityPoint : Packet
    {
        public override short Index => (short)ClientPacketIds.SpendAbilityPoint;

        public int Stat;

        protected override void ReadPacket(BinaryReader reader)
        {
            Stat = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Stat);
        }
    }

    /// <summary>
    /// Asks for another player's equipment and stats; Ranking marks an id taken from a ranking list.
    /// </summary>
    public sealed class Inspect : Packet
    {
        public override short Index => (short)ClientPacketIds.Inspect;

        public uint ObjectID;
        public bool Ranking;

        protected override void ReadPacket(BinaryReader reader)
        {
            // The body is five bytes: the four-byte object id, then one byte for Ranking.
            ObjectID = reader.ReadUInt32();
            Ranking = reader.ReadBoolean();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(ObjectID);
            writer.Write(Ranking);
        }
    }

    public sealed class AddFriend : Packet
    {
        public override short Index => (short)ClientPacketIds.AddFriend;

        public string Name = string.Empty;
        /// <summary>
        /// The name and the Blocked flag travel together in one packet.
        /// </summary>
        public bool Blocked;

        protected override void ReadPacket(BinaryReader reader)
        {
            Name = reader.ReadString();
            Blocked = reader.ReadBoolean();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            // A null Name is written as an empty string, because BinaryWriter.Write(string) throws
            // on null.
            writer.Write(Name ?? string.Empty);
            writer.Write(Blocked);
        }
    }

    /// <summary>
    /// The body is only the length-prefixed name.
    /// </summary>
    public sealed class Observe : Packet
    {
        public override short Index => (short)ClientPacketIds.Observe;

        public string Name = string.Empty;

        protected override void ReadPacket(BinaryReader reader)
        {
            Name = reader.ReadString();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Name ?? string.Empty);
        }
    }

    public sealed class SaveAutoOptions : Packet
    {
        public override short Index => (short)ClientPacketIds.SaveAutoOptions;

        public bool AutoPot, AutoMelee, AutoRt;
        /// <summary>
        /// The body is 23 bytes: three one-byte flags, then five four-byte ints in the order
        /// HpPercent, HpDelay, MpPercent, MpDelay, RtDelay.
        /// </summary>
        public int HpPercent, HpDelay, MpPercent, MpDelay, RtDelay;

        protected override void ReadPacket(BinaryReader reader)
        {
            // The read order must stay identical to WritePacket's, because the fields carry no
            // tags.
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

    public sealed class SendMail : Packet
    {
        public override short Index => (short)ClientPacketIds.SendMail;

        /// <summary>
        /// Name is sent first, then Message, each length-prefixed; a null in either goes out as an
        /// empty string.
        /// </summary>
        public string Name = string.Empty, Message = string.Empty;

        protected override void ReadPacket(BinaryReader reader)
        {
            Name = reader.ReadString();
            Message = reader.ReadString();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Name ?? string.Empty);
            writer.Write(Message ?? string.Empty);
        }
    }
}
