/*
 * Serializes client requests about group listings, applications, group run history, peer ratings
 * and loot roll votes. Each class derives from Packet and takes its Index from ClientPacketIds.
 * Each one's ReadPacket reads the same fields, in the same order, that its WritePacket writes. The
 * stream carries no field tags, so the byte layout is just the order of those calls. Classes with
 * empty read and write bodies carry no payload, so the id alone is the message. Strings use
 * BinaryWriter's length-prefixed form, which throws on null, so every writer here substitutes an
 * empty string.
 */
using System;
using System.IO;

namespace ClientPackets
{
    /// <summary>
    /// Carries four filters in a 6-byte body: two single bytes, then two ushorts that BinaryWriter
    /// writes little-endian.
    /// </summary>
    public sealed class RequestLFMList : Packet
    {
        public override short Index => (short)ClientPacketIds.RequestLFMList;

        /// <summary>
        /// Starts at 255 rather than 0. ReadPacket overwrites it from the stream, so this default
        /// only affects packets built and sent without setting it.
        /// </summary>
        public byte ActivityFilter = 255;
        public byte ClassFilter;
        public ushort MinLevelFilter;
        public ushort MaxLevelFilter;

        /// <summary>
        /// The read order must match WritePacket exactly. Swapping two reads would shift every
        /// later field onto the wrong bytes.
        /// </summary>
        protected override void ReadPacket(BinaryReader reader)
        {
            ActivityFilter = reader.ReadByte();
            ClassFilter = reader.ReadByte();
            MinLevelFilter = reader.ReadUInt16();
            MaxLevelFilter = reader.ReadUInt16();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(ActivityFilter);
            writer.Write(ClassFilter);
            writer.Write(MinLevelFilter);
            writer.Write(MaxLevelFilter);
        }
    }

    /// <summary>
    /// Has no body: the packet id is the whole message.
    /// </summary>
    public sealed class RequestLFMMapList : Packet
    {
        public override short Index => (short)ClientPacketIds.RequestLFMMapList;
        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }

    public sealed class RequestNearbyPlayers : Packet
    {
        public override short Index => (short)ClientPacketIds.RequestNearbyPlayers;
        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }

    public sealed class RequestGroupRunHistory : Packet
    {
        /// <summary>
        /// Offset and Count are sent as signed 32-bit ints, 8 bytes in all. Negative values pass
        /// through unchanged, since neither method checks them.
        /// </summary>
        public int Offset;
        /// <summary>
        /// Defaults to 100 on a newly built packet. A received packet always takes the sender's
        /// value instead.
        /// </summary>
        public int Count = 100;

        public override short Index => (short)ClientPacketIds.RequestGroupRunHistory;

        protected override void ReadPacket(BinaryReader reader)
        {
            Offset = reader.ReadInt32();
            Count = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Offset);
            writer.Write(Count);
        }
    }

    public sealed class RequestLiveGroupRollRankings : Packet
    {
        public override short Index => (short)ClientPacketIds.RequestLiveGroupRollRankings;
        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }

    public sealed class RequestGroupLeaderVote : Packet
    {
        public override short Index => (short)ClientPacketIds.RequestGroupLeaderVote;
        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }

    /// <summary>
    /// Sends a target name, four one-byte scores and a free-text note, in that order.
    /// </summary>
    public sealed class SubmitGroupPeerRating : Packet
    {
        public string TargetName = "";
        /// <summary>
        /// The four scores are plain bytes, so each holds 0 to 255. Nothing in this class narrows
        /// that range.
        /// </summary>
        public byte Honesty;
        public byte Friendly;
        public byte Sharing;
        public byte Useful;
        public string Note = "";

        public override short Index => (short)ClientPacketIds.SubmitGroupPeerRating;

        protected override void ReadPacket(BinaryReader reader)
        {
            TargetName = reader.ReadString();
            Honesty = reader.ReadByte();
            Friendly = reader.ReadByte();
            Sharing = reader.ReadByte();
            Useful = reader.ReadByte();
            Note = reader.ReadString();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            // BinaryWriter.Write(string) throws on null, so a null name goes out as an empty
            // string. A 3-character ASCII name costs 1 length byte plus 3 data bytes.
            writer.Write(TargetName ?? "");
            writer.Write(Honesty);
            writer.Write(Friendly);
            writer.Write(Sharing);
            writer.Write(Useful);
            writer.Write(Note ?? "");
        }
    }

    public sealed class RequestMyGroupPeerRatings : Packet
    {
        public override short Index => (short)ClientPacketIds.RequestMyGroupPeerRatings;
        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }

    /// <summary>
    /// The wire layout is Name and Description as strings, then seven bytes, three ushorts,
    /// MaxMembers, PasswordHash, three ints and one byte. That is 27 fixed bytes plus three
    /// length-prefixed strings.
    /// </summary>
    public sealed class CreateLFMListing : Packet
    {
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
        /// <summary>
        /// Sent exactly as the caller set it. Nothing in this class hashes, checks or trims it.
        /// </summary>
        public string PasswordHash = "";
        /// <summary>
        /// The map index and the meeting coordinates are signed 32-bit ints, 12 bytes together,
        /// with no range check.
        /// </summary>
        public int MeetingMapIndex;
        public int MeetingX;
        public int MeetingY;
        public byte MeetingPointVisibility;

        public override short Index => (short)ClientPacketIds.CreateLFMListing;

        /// <summary>
        /// Mirrors WritePacket field for field. Adding a field means adding it at the same position
        /// in both methods.
        /// </summary>
        protected override void ReadPacket(BinaryReader reader)
        {
            Name = reader.ReadString();
            Description = reader.ReadString();
            Activity = reader.ReadByte();
            LootMode = reader.ReadByte();
            Difficulty = reader.ReadByte();
            GoldLootMode = reader.ReadByte();
            WarriorSlots = reader.ReadByte();
            WizardSlots = reader.ReadByte();
            TaoistSlots = reader.ReadByte();
            MinLevel = reader.ReadUInt16();
            MaxLevel = reader.ReadUInt16();
            DurationMinutes = reader.ReadUInt16();
            MaxMembers = reader.ReadByte();
            PasswordHash = reader.ReadString();
            MeetingMapIndex = reader.ReadInt32();
            MeetingX = reader.ReadInt32();
            MeetingY = reader.ReadInt32();
            MeetingPointVisibility = reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Name ?? "");
            writer.Write(Description ?? "");
            writer.Write(Activity);
            writer.Write(LootMode);
            writer.Write(Difficulty);
            writer.Write(GoldLootMode);
            writer.Write(WarriorSlots);
            writer.Write(WizardSlots);
            writer.Write(TaoistSlots);
            writer.Write(MinLevel);
            writer.Write(MaxLevel);
            writer.Write(DurationMinutes);
            writer.Write(MaxMembers);
            writer.Write(PasswordHash ?? "");
            writer.Write(MeetingMapIndex);
            writer.Write(MeetingX);
            writer.Write(MeetingY);
            writer.Write(MeetingPointVisibility);
        }
    }

    /// <summary>
    /// Has the same fields in the same order as CreateLFMListing. Only Index differs, so the two
    /// bodies cannot be told apart without the id.
    /// </summary>
    public sealed class UpdateLFMListing : Packet
    {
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
        public string PasswordHash = "";
        public int MeetingMapIndex;
        public int MeetingX;
        public int MeetingY;
        public byte MeetingPointVisibility;

        public override short Index => (short)ClientPacketIds.UpdateLFMListing;

        protected override void ReadPacket(BinaryReader reader)
        {
            Name = reader.ReadString();
            Description = reader.ReadString();
            Activity = reader.ReadByte();
            LootMode = reader.ReadByte();
            Difficulty = reader.ReadByte();
            GoldLootMode = reader.ReadByte();
            WarriorSlots = reader.ReadByte();
            WizardSlots = reader.ReadByte();
            TaoistSlots = reader.ReadByte();
            MinLevel = reader.ReadUInt16();
            MaxLevel = reader.ReadUInt16();
            DurationMinutes = reader.ReadUInt16();
            MaxMembers = reader.ReadByte();
            PasswordHash = reader.ReadString();
            MeetingMapIndex = reader.ReadInt32();
            MeetingX = reader.ReadInt32();
            MeetingY = reader.ReadInt32();
            MeetingPointVisibility = reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Name ?? "");
            writer.Write(Description ?? "");
            writer.Write(Activity);
            writer.Write(LootMode);
            writer.Write(Difficulty);
            writer.Write(GoldLootMode);
            writer.Write(WarriorSlots);
            writer.Write(WizardSlots);
            writer.Write(TaoistSlots);
            writer.Write(MinLevel);
            writer.Write(MaxLevel);
            writer.Write(DurationMinutes);
            writer.Write(MaxMembers);
            writer.Write(PasswordHash ?? "");
            writer.Write(MeetingMapIndex);
            writer.Write(MeetingX);
            writer.Write(MeetingY);
            writer.Write(MeetingPointVisibility);
        }
    }

    public sealed class DelistLFM : Packet
    {
        public override short Index => (short)ClientPacketIds.DelistLFM;
        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }

    /// <summary>
    /// Sends the leader's name, then Password as a plain string, unlike the PasswordHash field of
    /// the listing packets.
    /// </summary>
    public sealed class ApplyToGroup : Packet
    {
        public string LeaderName = "";
        public string Password = "";

        public override short Index => (short)ClientPacketIds.ApplyToGroup;

        protected override void ReadPacket(BinaryReader reader)
        {
            LeaderName = reader.ReadString();
            Password = reader.ReadString();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(LeaderName ?? "");
            writer.Write(Password ?? "");
        }
    }

    /// <summary>
    /// Has the same one-string layout as LFMAcceptApplicant. Only Index tells the two apart.
    /// </summary>
    public sealed class LFMDeclineApplicant : Packet
    {
        public string ApplicantName = "";

        public override short Index => (short)ClientPacketIds.LFMDeclineApplicant;

        protected override void ReadPacket(BinaryReader reader) => ApplicantName = reader.ReadString();
        protected override void WritePacket(BinaryWriter writer) => writer.Write(ApplicantName ?? "");
    }

    public sealed class LFMAcceptApplicant : Packet
    {
        public string ApplicantName = "";

        public override short Index => (short)ClientPacketIds.LFMAcceptApplicant;

        protected override void ReadPacket(BinaryReader reader) => ApplicantName = reader.ReadString();
        protected override void WritePacket(BinaryWriter writer) => writer.Write(ApplicantName ?? "");
    }

    public sealed class ClearLFMMeetingPoint : Packet
    {
        public override short Index => (short)ClientPacketIds.ClearLFMMeetingPoint;

        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }

    /// <summary>
    /// Index is declared before the field here. Member declaration order has no effect on the wire;
    /// only the read and write calls set the layout.
    /// </summary>
    public sealed class CancelGroupApplication : Packet
    {
        public override short Index => (short)ClientPacketIds.CancelGroupApplication;

        public string LeaderName = "";

        protected override void ReadPacket(BinaryReader reader) => LeaderName = reader.ReadString();
        protected override void WritePacket(BinaryWriter writer) => writer.Write(LeaderName ?? "");
    }

    /// <summary>
    /// A 5-byte body: a 4-byte roll id, then one byte for the vote.
    /// </summary>
    public sealed class LootRollVote : Packet
    {
        public override short Index => (short)ClientPacketIds.LootRollVote;

        public int RollId;
        public bool Roll;

        protected override void ReadPacket(BinaryReader reader)
        {
            RollId = reader.ReadInt32();
            // ReadBoolean treats any nonzero byte as true, while writing always emits 0 or 1.
            Roll = reader.ReadBoolean();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(RollId);
            writer.Write(Roll);
        }
    }
}
