/*
 * Serializes a list of players as an Int32 count followed by entries of name, guild, one class
 * byte and a UInt16 level. The entries are read back in the same order into a list cleared before
 * filling.
 */
using System.Collections.Generic;
using System.IO;

namespace ServerPackets
{
    public sealed class NearbyPlayerList : Packet
    {
        public override short Index => (short)ServerPacketIds.NearbyPlayerList;

        public List<NearbyPlayerEntry> Players = new List<NearbyPlayerEntry>();

        protected override void ReadPacket(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            Players.Clear();
            for (int i = 0; i < count; i++)
                Players.Add(new NearbyPlayerEntry(reader));
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            // A null Players list is sent as a count of 0, and null name or guild strings are sent
            // as empty.
            writer.Write(Players?.Count ?? 0);
            if (Players != null)
                foreach (var p in Players)
                    p.Write(writer);
        }
    }

    public class NearbyPlayerEntry
    {
        public string Name = "";
        public string Guild = "";
        public byte Class;
        public ushort Level;

        public NearbyPlayerEntry() { }

        /// <summary>
        /// Each entry is two length-prefixed strings plus 3 fixed bytes.
        /// </summary>
        public NearbyPlayerEntry(BinaryReader r)
        {
            Name = r.ReadString();
            Guild = r.ReadString();
            Class = r.ReadByte();
            Level = r.ReadUInt16();
        }

        public void Write(BinaryWriter w)
        {
            w.Write(Name ?? "");
            w.Write(Guild ?? "");
            w.Write(Class);
            w.Write(Level);
        }
    }
}
