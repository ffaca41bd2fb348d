/*
 * Serializes a server message holding a batch of group runs. Each run has its settings, timing,
 * maps, loot roll totals, member rosters at start and end, and kill and item counts.
 * GroupRunHistory writes two Int32 values, then a counted list of GroupRunHistoryEntry records,
 * then a trailing Int64. Each entry in turn writes two counted lists of GroupRunMemberEntry.
 * Reading walks the same sequence, so every nested list must be fully consumed before the next
 * field can be found. Field order must also match exactly between Write and the reading
 * constructor.
 */
using System.Collections.Generic;
using System.IO;

namespace ServerPackets
{
    public sealed class GroupRunHistory : Packet
    {
        public override short Index => (short)ServerPacketIds.GroupRunHistory;

        /// <summary>
        /// Offset, TotalCount and the list's own count are written as three separate Int32 values.
        /// Nothing here ties TotalCount to Runs.Count, so a batch may hold fewer runs than
        /// TotalCount.
        /// </summary>
        public int Offset;
        public int TotalCount;
        public List<GroupRunHistoryEntry> Runs = new List<GroupRunHistoryEntry>();
        public long ServerSnapshotTicks;

        protected override void ReadPacket(BinaryReader reader)
        {
            Offset = reader.ReadInt32();
            TotalCount = reader.ReadInt32();
            int count = reader.ReadInt32();
            // Cleared first so a reused packet holds only the runs just read. A count of zero or
            // below leaves it empty.
            Runs.Clear();
            for (int i = 0; i < count; i++)
                Runs.Add(new GroupRunHistoryEntry(reader));
            // Read only after every run has been consumed, because it follows the list on the
            // wire.
            ServerSnapshotTicks = reader.ReadInt64();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Offset);
            writer.Write(TotalCount);
            // A null Runs list is sent as a count of 0, which the reader turns into an empty list.
            writer.Write(Runs?.Count ?? 0);
            if (Runs != null)
                foreach (var r in Runs)
                    r.Write(writer);
            writer.Write(ServerSnapshotTicks);
        }
    }

    public class GroupRunHistoryEntry
    {
        public long RunId;
        public string LeaderName = "";
        public string GroupName = "";
        public byte Activity;
        public byte LootMode;
        public byte GoldLootMode;
        public byte MaxMembers;
        public ushort MinLevel;
        public ushort MaxLevel;
        public long StartTicks;
        public long EndTicks;
        public int DurationSeconds;

        /// <summary>
        /// Map indexes stay -1 until read or assigned. The matching map names travel separately as
        /// strings.
        /// </summary>
        public int StartMapIndex = -1;
        public int EndMapIndex = -1;
        public string StartMapName = "";
        public string EndMapName = "";
        public int MapChanges;
        public string EndReason = "";

        public int LootRollsTotal;
        public string LootRollWinnersSummary = "";

        public List<GroupRunMemberEntry> MembersStart = new List<GroupRunMemberEntry>();
        public List<GroupRunMemberEntry> MembersEnd = new List<GroupRunMemberEntry>();

        public int MonstersKilled;
        public int SubBossesKilled;
        public int BossesKilled;
        public long GoldCollected;
        public int ItemsCommon;
        public int ItemsRare;
        public int ItemsLegendary;
        public int ItemsMythical;
        public int ItemsGodly;
        public int ItemsAncient;

        public GroupRunHistoryEntry() { }

        public GroupRunHistoryEntry(BinaryReader r)
        {
            RunId = r.ReadInt64();
            LeaderName = r.ReadString();
            GroupName = r.ReadString();
            Activity = r.ReadByte();
            LootMode = r.ReadByte();
            GoldLootMode = r.ReadByte();
            MaxMembers = r.ReadByte();
            MinLevel = r.ReadUInt16();
            MaxLevel = r.ReadUInt16();
            StartTicks = r.ReadInt64();
            EndTicks = r.ReadInt64();
            DurationSeconds = r.ReadInt32();
            StartMapIndex = r.ReadInt32();
            EndMapIndex = r.ReadInt32();
            StartMapName = r.ReadString();
            EndMapName = r.ReadString();
            MapChanges = r.ReadInt32();
            EndReason = r.ReadString();
            LootRollsTotal = r.ReadInt32();
            LootRollWinnersSummary = r.ReadString();
            // Each roster is cleared before filling and is preceded on the wire by its own Int32
            // count. For example, a start roster of two and an end roster of one reads as 2, two
            // members, 1, one member.
            MembersStart.Clear();
            {
                int cs = r.ReadInt32();
                for (int i = 0; i < cs; i++)
                    MembersStart.Add(new GroupRunMemberEntry(r));
            }
            MembersEnd.Clear();
            {
                int ce = r.ReadInt32();
                for (int i = 0; i < ce; i++)
                    MembersEnd.Add(new GroupRunMemberEntry(r));
            }
            MonstersKilled = r.ReadInt32();
            SubBossesKilled = r.ReadInt32();
            BossesKilled = r.ReadInt32();
            GoldCollected = r.ReadInt64();
            ItemsCommon = r.ReadInt32();
            ItemsRare = r.ReadInt32();
            ItemsLegendary = r.ReadInt32();
            ItemsMythical = r.ReadInt32();
            ItemsGodly = r.ReadInt32();
            ItemsAncient = r.ReadInt32();
        }

        public void Write(BinaryWriter w)
        {
            w.Write(RunId);
            w.Write(LeaderName ?? "");
            w.Write(GroupName ?? "");
            w.Write(Activity);
            w.Write(LootMode);
            w.Write(GoldLootMode);
            w.Write(MaxMembers);
            w.Write(MinLevel);
            w.Write(MaxLevel);
            w.Write(StartTicks);
            w.Write(EndTicks);
            w.Write(DurationSeconds);
            w.Write(StartMapIndex);
            w.Write(EndMapIndex);
            // Null strings are replaced by empty ones because BinaryWriter.Write rejects null, so
            // they read back as empty rather than null.
            w.Write(StartMapName ?? "");
            w.Write(EndMapName ?? "");
            w.Write(MapChanges);
            w.Write(EndReason ?? "");
            w.Write(LootRollsTotal);
            w.Write(LootRollWinnersSummary ?? "");
            // A null roster is written as count 0 and skipped, which keeps the two count-prefixed
            // blocks aligned with what the reader expects.
            w.Write(MembersStart?.Count ?? 0);
            if (MembersStart != null)
                foreach (var m in MembersStart)
                    m.Write(w);
            w.Write(MembersEnd?.Count ?? 0);
            if (MembersEnd != null)
                foreach (var m in MembersEnd)
                    m.Write(w);
            w.Write(MonstersKilled);
            w.Write(SubBossesKilled);
            w.Write(BossesKilled);
            w.Write(GoldCollected);
            w.Write(ItemsCommon);
            w.Write(ItemsRare);
            w.Write(ItemsLegendary);
            w.Write(ItemsMythical);
            w.Write(ItemsGodly);
            w.Write(ItemsAncient);
        }
    }

    /// <summary>
    /// A member record is its length-prefixed name followed by 3 fixed bytes: one byte for Class
    /// and a UInt16 Level. A three-character ASCII name therefore makes 7 bytes in all.
    /// </summary>
    public class GroupRunMemberEntry
    {
        public string Name = "";
        public byte Class;
        public ushort Level;

        public GroupRunMemberEntry() { }

        public GroupRunMemberEntry(BinaryReader r)
        {
            Name = r.ReadString();
            Class = r.ReadByte();
            Level = r.ReadUInt16();
        }

        public void Write(BinaryWriter w)
        {
            w.Write(Name ?? "");
            w.Write(Class);
            w.Write(Level);
        }
    }
}
