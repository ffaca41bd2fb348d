/*
 * Serializes a server message listing posted groups. LFMListings writes an Int32 count and then
 * each LFMListingEntry, whose constructor and Write method handle the same fields in the same
 * order. An entry carries the group's text, settings, per-class slots and current counts, a
 * password flag, a meeting location with its map title, and a posting time. Entries sit back to
 * back with no separators, so any change to one side's field order must be mirrored on the other.
 */
using System.Collections.Generic;
using System.IO;

namespace ServerPackets
{
    public sealed class LFMListings : Packet
    {
        public override short Index => (short)ServerPacketIds.LFMListings;

        public List<LFMListingEntry> Listings = new List<LFMListingEntry>();

        protected override void ReadPacket(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            // Cleared first so a reused packet holds only the listings just read. A count of zero
            // or below leaves it empty.
            Listings.Clear();
            for (int i = 0; i < count; i++)
                Listings.Add(new LFMListingEntry(reader));
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            // A null Listings list is sent as zero entries and reads back as an empty list.
            writer.Write(Listings?.Count ?? 0);
            if (Listings != null)
                foreach (var l in Listings)
                    l.Write(writer);
        }
    }

    /// <summary>
    /// Besides four length-prefixed strings, an entry takes 40 fixed bytes: seven single bytes,
    /// three UInt16 values (6), five count bytes, one Boolean, three Int32 meeting values (12), one
    /// visibility byte and an Int64 (8).
    /// </summary>
    public class LFMListingEntry
    {
        public string LeaderName = "";
        public string Name = "";
        public string Description = "";
        public byte Activity;
        public byte LootMode;
        public byte Difficulty;
        public byte GoldLootMode;
        public byte WarriorSlots;
        public byte WizardSlots;
        public byte TaoistSlots;
        public ushort MinLevel;
        public ushort MaxLevel;
        public ushort DurationMinutes;
        public byte MaxMembers;
        public byte CurrentCount;
        public byte CurrentWarriorCount;
        public byte CurrentWizardCount;
        public byte CurrentTaoistCount;
        public bool PasswordProtected;
        public int MeetingMapIndex;
        public int MeetingX;
        public int MeetingY;
        public byte MeetingPointVisibility;
        public string MeetingMapTitle = "";
        public long PostedTimeTicks;

        public LFMListingEntry() { }

        public LFMListingEntry(BinaryReader r)
        {
            LeaderName = r.ReadString();
            Name = r.ReadString();
            Description = r.ReadString();
            Activity = r.ReadByte();
            LootMode = r.ReadByte();
            Difficulty = r.ReadByte();
            GoldLootMode = r.ReadByte();
            WarriorSlots = r.ReadByte();
            WizardSlots = r.ReadByte();
            TaoistSlots = r.ReadByte();
            MinLevel = r.ReadUInt16();
            MaxLevel = r.ReadUInt16();
            DurationMinutes = r.ReadUInt16();
            MaxMembers = r.ReadByte();
            CurrentCount = r.ReadByte();
            CurrentWarriorCount = r.ReadByte();
            CurrentWizardCount = r.ReadByte();
            CurrentTaoistCount = r.ReadByte();
            // A Boolean is one byte on the wire, read with ReadBoolean to match Write(bool) in
            // Write.
            PasswordProtected = r.ReadBoolean();
            MeetingMapIndex = r.ReadInt32();
            MeetingX = r.ReadInt32();
            MeetingY = r.ReadInt32();
            MeetingPointVisibility = r.ReadByte();
            MeetingMapTitle = r.ReadString();
            PostedTimeTicks = r.ReadInt64();
        }

        public void Write(BinaryWriter w)
        {
            // Each string falls back to empty because BinaryWriter.Write throws on null, so empty
            // and null look the same to the reader.
            w.Write(LeaderName ?? "");
            w.Write(Name ?? "");
            w.Write(Description ?? "");
            w.Write(Activity);
            w.Write(LootMode);
            w.Write(Difficulty);
            w.Write(GoldLootMode);
            w.Write(WarriorSlots);
            w.Write(WizardSlots);
            w.Write(TaoistSlots);
            w.Write(MinLevel);
            w.Write(MaxLevel);
            w.Write(DurationMinutes);
            w.Write(MaxMembers);
            w.Write(CurrentCount);
            w.Write(CurrentWarriorCount);
            w.Write(CurrentWizardCount);
            w.Write(CurrentTaoistCount);
            w.Write(PasswordProtected);
            w.Write(MeetingMapIndex);
            w.Write(MeetingX);
            w.Write(MeetingY);
            w.Write(MeetingPointVisibility);
            w.Write(MeetingMapTitle ?? "");
            w.Write(PostedTimeTicks);
        }
    }
}
