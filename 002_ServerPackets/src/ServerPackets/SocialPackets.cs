using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ServerPackets
{
    /// <summary>
    /// The player's group, leader first; Maps holds each member's map name in the same order.
    /// </summary>
    public sealed class GroupMemberList : Packet
    {
        public override short Index => (short)ServerPacketIds.GroupMemberList;

        public List<GroupMember> Members = new List<GroupMember>();
        public List<string> Maps = new List<string>();

        protected override void ReadPacket(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            Members = Enumerable.Range(0, count).Select(i => new GroupMember(reader)).ToList();
            Maps = Enumerable.Range(0, count).Select(i => reader.ReadString()).ToList();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Members.Count);
            foreach (GroupMember m in Members) m.Save(writer);
            for (int i = 0; i < Members.Count; i++) writer.Write(i < Maps.Count ? Maps[i] ?? "" : "");
        }
    }

    /// <summary>
    /// Whether the player accepts group invites.
    /// </summary>
    public sealed class GroupAllowed : Packet
    {
        public override short Index => (short)ServerPacketIds.GroupAllowed;

        public bool AllowGroup;

        protected override void ReadPacket(BinaryReader reader) { AllowGroup = reader.ReadBoolean(); }
        protected override void WritePacket(BinaryWriter writer) { writer.Write(AllowGroup); }
    }

    /// <summary>
    /// Tells a group leader that a player applied to the listing.
    /// </summary>
    public sealed class LFMApplicant : Packet
    {
        public override short Index => (short)ServerPacketIds.LFMApplicant;

        public string Name = "";
        public ushort Level;
        public string Guild = "";

        protected override void ReadPacket(BinaryReader reader)
        {
            Name = reader.ReadString();
            Level = reader.ReadUInt16();
            Guild = reader.ReadString();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Name ?? "");
            writer.Write(Level);
            writer.Write(Guild ?? "");
        }
    }

    /// <summary>
    /// Tells a group leader that an applicant withdrew the application.
    /// </summary>
    public sealed class LFMApplicantWithdrawn : Packet
    {
        public override short Index => (short)ServerPacketIds.LFMApplicantWithdrawn;

        public string Name = "";

        protected override void ReadPacket(BinaryReader reader) { Name = reader.ReadString(); }
        protected override void WritePacket(BinaryWriter writer) { writer.Write(Name ?? ""); }
    }

    /// <summary>
    /// The player's private ratings of past group members, and the names the player may rate.
    /// </summary>
    public sealed class MyGroupPeerRatings : Packet
    {
        public override short Index => (short)ServerPacketIds.MyGroupPeerRatings;

        public List<string> EligibleNames = new List<string>();
        public List<MyGroupPeerRatingEntry> Entries = new List<MyGroupPeerRatingEntry>();

        protected override void ReadPacket(BinaryReader reader)
        {
            EligibleNames = Enumerable.Range(0, reader.ReadInt32()).Select(i => reader.ReadString()).ToList();
            Entries = Enumerable.Range(0, reader.ReadInt32()).Select(i => new MyGroupPeerRatingEntry
            {
                TargetName = reader.ReadString(),
                Honesty = reader.ReadByte(),
                Friendly = reader.ReadByte(),
                Sharing = reader.ReadByte(),
                Useful = reader.ReadByte(),
                Note = reader.ReadString(),
                RatedTimeTicks = reader.ReadInt64()
            }).ToList();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(EligibleNames.Count);
            foreach (string name in EligibleNames) writer.Write(name ?? "");
            writer.Write(Entries.Count);
            foreach (MyGroupPeerRatingEntry e in Entries)
            {
                writer.Write(e.TargetName ?? "");
                writer.Write(e.Honesty);
                writer.Write(e.Friendly);
                writer.Write(e.Sharing);
                writer.Write(e.Useful);
                writer.Write(e.Note ?? "");
                writer.Write(e.RatedTimeTicks);
            }
        }
    }

    public class MyGroupPeerRatingEntry
    {
        public string TargetName = "";
        public byte Honesty, Friendly, Sharing, Useful;
        public string Note = "";
        public long RatedTimeTicks;
    }

    /// <summary>
    /// The player's friends and blocked players, sent in answer to RefreshFriends, AddFriend and RemoveFriend.
    /// </summary>
    public sealed class FriendList : Packet
    {
        public override short Index => (short)ServerPacketIds.FriendList;

        public List<FriendEntry> Friends = new List<FriendEntry>();

        protected override void ReadPacket(BinaryReader reader)
        {
            Friends = Enumerable.Range(0, reader.ReadInt32()).Select(i => new FriendEntry
            {
                Name = reader.ReadString(),
                Blocked = reader.ReadBoolean(),
                Online = reader.ReadBoolean()
            }).ToList();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Friends.Count);
            foreach (FriendEntry f in Friends)
            {
                writer.Write(f.Name ?? "");
                writer.Write(f.Blocked);
                writer.Write(f.Online);
            }
        }
    }

    public class FriendEntry
    {
        public string Name = "";
        public bool Blocked, Online;
    }
}
