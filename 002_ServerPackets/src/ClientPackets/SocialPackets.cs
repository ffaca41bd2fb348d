using System.IO;

namespace ClientPackets
{
    /// <summary>
    /// Allows (true) or refuses group invites.
    /// </summary>
    public sealed class SwitchGroup : Packet
    {
        public override short Index => (short)ClientPacketIds.SwitchGroup;

        public bool AllowGroup;

        protected override void ReadPacket(BinaryReader reader) { AllowGroup = reader.ReadBoolean(); }
        protected override void WritePacket(BinaryWriter writer) { writer.Write(AllowGroup); }
    }

    /// <summary>
    /// Invites a player to the group.
    /// </summary>
    public sealed class AddMember : Packet
    {
        public override short Index => (short)ClientPacketIds.AddMember;

        public string Name = "";

        protected override void ReadPacket(BinaryReader reader) { Name = reader.ReadString(); }
        protected override void WritePacket(BinaryWriter writer) { writer.Write(Name ?? ""); }
    }

    /// <summary>
    /// Removes a player from the group.
    /// </summary>
    public sealed class DelMember : Packet
    {
        public override short Index => (short)ClientPacketIds.DelMember;

        public string Name = "";

        protected override void ReadPacket(BinaryReader reader) { Name = reader.ReadString(); }
        protected override void WritePacket(BinaryWriter writer) { writer.Write(Name ?? ""); }
    }

    /// <summary>
    /// Removes a player from the friend list or the blacklist.
    /// </summary>
    public sealed class RemoveFriend : Packet
    {
        public override short Index => (short)ClientPacketIds.RemoveFriend;

        public string Name = "";

        protected override void ReadPacket(BinaryReader reader) { Name = reader.ReadString(); }
        protected override void WritePacket(BinaryWriter writer) { writer.Write(Name ?? ""); }
    }

    /// <summary>
    /// Asks for the friend list (answered with FriendList).
    /// </summary>
    public sealed class RefreshFriends : Packet
    {
        public override short Index => (short)ClientPacketIds.RefreshFriends;
        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }
}
