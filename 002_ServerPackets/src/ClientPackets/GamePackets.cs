/*
 * Carries a typed chat line or the id of a chest to open from client to server.
 */
using System.IO;

namespace ClientPackets
{
    /// <summary>
    /// A line the player typed, '@' commands included.
    /// </summary>
    public sealed class Chat : Packet
    {
        public override short Index => (short)ClientPacketIds.Chat;

        public string Message = string.Empty;

        protected override void ReadPacket(BinaryReader reader)
        {
            Message = reader.ReadString();
        }

        /// <summary>
        /// A null Message goes out as an empty string, so the server always gets a length-prefixed
        /// string to read.
        /// </summary>
        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Message ?? string.Empty);
        }
    }

    public sealed class OpenChest : Packet
    {
        public override short Index => (short)ClientPacketIds.OpenChest;

        public uint ObjectID;

        protected override void ReadPacket(BinaryReader reader)
        {
            ObjectID = reader.ReadUInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            // The four-byte object id is the packet's whole body.
            writer.Write(ObjectID);
        }
    }
}
