/*
 * Serializes a list of maps as an Int32 count followed by pairs of an Int32 map index and a
 * length-prefixed title. These are read back in the same order into a list cleared before filling.
 */
using System.Collections.Generic;
using System.IO;

namespace ServerPackets
{
    public sealed class LFMMapList : Packet
    {
        public override short Index => (short)ServerPacketIds.LFMMapList;

        public List<LFMMapListEntry> Maps = new List<LFMMapListEntry>();

        protected override void ReadPacket(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            Maps.Clear();
            for (int i = 0; i < count; i++)
                Maps.Add(new LFMMapListEntry(reader));
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            // A null Maps list goes out as a count of 0, and each null title is written as an
            // empty string.
            writer.Write(Maps?.Count ?? 0);
            if (Maps != null)
                foreach (var m in Maps)
                    m.Write(writer);
        }
    }

    public class LFMMapListEntry
    {
        public int MapIndex;
        public string Title = "";

        public LFMMapListEntry() { }

        public LFMMapListEntry(BinaryReader r)
        {
            MapIndex = r.ReadInt32();
            Title = r.ReadString();
        }

        public void Write(BinaryWriter w)
        {
            w.Write(MapIndex);
            w.Write(Title ?? "");
        }
    }
}
