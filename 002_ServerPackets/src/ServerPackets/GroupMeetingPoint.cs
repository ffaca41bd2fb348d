/*
 * Serializes two server messages about group meeting points. The first is a single point given by
 * map index and X and Y. The second is a list of points for one map, and each point carries an
 * entry with group details. Every type writes its fields in a fixed order and reads them back in
 * exactly that order, so a field added on one side must be added at the same position on the
 * other. Lists travel as an Int32 count followed by that many entries.
 */
using System.Collections.Generic;
using System.IO;

namespace ServerPackets
{
    public sealed class GroupMeetingPoint : Packet
    {
        public override short Index => (short)ServerPacketIds.GroupMeetingPoint;

        /// <summary>
        /// Holds -1 until it is read or assigned, so a packet written without setting it carries
        /// -1.
        /// </summary>
        public int MapIndex = -1;
        public int X;
        public int Y;

        /// <summary>
        /// Consumes three Int32 values, 12 bytes in all, in the order WritePacket emits them.
        /// </summary>
        protected override void ReadPacket(BinaryReader reader)
        {
            MapIndex = reader.ReadInt32();
            X = reader.ReadInt32();
            Y = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(MapIndex);
            writer.Write(X);
            writer.Write(Y);
        }
    }

    public sealed class MapMeetingPoints : Packet
    {
        public override short Index => (short)ServerPacketIds.MapMeetingPoints;

        public int MapIndex = -1;
        public List<MapMeetingPointEntry> Points = new List<MapMeetingPointEntry>();

        /// <summary>
        /// Clears Points before refilling so a reused instance holds only the entries just read. A
        /// count of zero or below adds nothing.
        /// </summary>
        protected override void ReadPacket(BinaryReader reader)
        {
            MapIndex = reader.ReadInt32();
            int count = reader.ReadInt32();
            Points.Clear();
            for (int i = 0; i < count; i++)
                Points.Add(new MapMeetingPointEntry(reader));
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(MapIndex);
            // A null Points list goes out as a count of 0 with no entries, and the reader turns
            // that into an empty list.
            writer.Write(Points?.Count ?? 0);
            if (Points != null)
                foreach (var p in Points)
                    p.Write(writer);
        }
    }

    /// <summary>
    /// Apart from its two length-prefixed strings, an entry takes 31 fixed bytes: six single bytes,
    /// three UInt16 values (6), two more bytes, two Int32 coordinates (8), one Int64 (8) and the
    /// final byte.
    /// </summary>
    public class MapMeetingPointEntry
    {
        public string LeaderName = "";
        public string GroupName = "";
        public byte Activity;
        public byte LootMode;
        public byte GoldLootMode;
        public byte WarriorSlots;
        public byte WizardSlots;
        public byte TaoistSlots;
        public ushort MinLevel;
        public ushort MaxLevel;
        public ushort DurationMinutes;
        public byte MaxMembers;
        public byte CurrentCount;
        public int X;
        public int Y;
        public long PostedTimeTicks;
        public byte MarkerVariant;

        public MapMeetingPointEntry() { }

        public MapMeetingPointEntry(BinaryReader r)
        {
            LeaderName = r.ReadString();
            GroupName = r.ReadString();
            Activity = r.ReadByte();
            LootMode = r.ReadByte();
            GoldLootMode = r.ReadByte();
            WarriorSlots = r.ReadByte();
            WizardSlots = r.ReadByte();
            TaoistSlots = r.ReadByte();
            MinLevel = r.ReadUInt16();
            MaxLevel = r.ReadUInt16();
            DurationMinutes = r.ReadUInt16();
            MaxMembers = r.ReadByte();
            CurrentCount = r.ReadByte();
            X = r.ReadInt32();
            Y = r.ReadInt32();
            PostedTimeTicks = r.ReadInt64();
            MarkerVariant = r.ReadByte();
        }

        public void Write(BinaryWriter w)
        {
            // BinaryWriter.Write throws on a null string, so null names are sent as empty strings
            // and read back as empty.
            w.Write(LeaderName ?? "");
            w.Write(GroupName ?? "");
            w.Write(Activity);
            w.Write(LootMode);
            w.Write(GoldLootMode);
            w.Write(WarriorSlots);
            w.Write(WizardSlots);
            w.Write(TaoistSlots);
            w.Write(MinLevel);
            w.Write(MaxLevel);
            w.Write(DurationMinutes);
            w.Write(MaxMembers);
            w.Write(CurrentCount);
            w.Write(X);
            w.Write(Y);
            w.Write(PostedTimeTicks);
            w.Write(MarkerVariant);
        }
    }
}
