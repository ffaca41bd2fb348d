using System.IO;

namespace ServerPackets
{
    /// <summary>
    /// A quest shown to the player, with its progress; NPCIndex is the NPC it is shown at.
    /// </summary>
    public sealed class ChangeQuest : Packet
    {
        public override short Index => (short)ServerPacketIds.ChangeQuest;

        public ClientQuestProgress Quest = new ClientQuestProgress();
        public uint NPCIndex;

        protected override void ReadPacket(BinaryReader reader)
        {
            Quest = new ClientQuestProgress(reader);
            NPCIndex = reader.ReadUInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            (Quest ?? new ClientQuestProgress()).Save(writer);
            writer.Write(NPCIndex);
        }
    }
}
