using System.Collections.Generic;
using System.IO;

namespace ServerPackets
{
    /// <summary>
    /// The season pass (null when no season runs), the claimed rewards (a free claim keyed by its
    /// level, a premium one by level + 1000000), whether the player owns premium, and the player's
    /// season level and experience (a percentage of the next level).
    /// </summary>
    public sealed class SeasonPassData : Packet
    {
        public override short Index => (short)ServerPacketIds.SeasonPassData;

        public SeasonPassInfo Info;
        public List<int> Claims = new List<int>();
        public bool Premium;
        public int Level;
        public int Experience;

        protected override void ReadPacket(BinaryReader reader)
        {
            Info = reader.ReadBoolean() ? new SeasonPassInfo(reader) : null;
            Claims.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                Claims.Add(reader.ReadInt32());
            Premium = reader.ReadBoolean();
            Level = reader.ReadInt32();
            Experience = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Info != null);
            Info?.Save(writer);
            writer.Write(Claims?.Count ?? 0);
            if (Claims != null)
                foreach (int claim in Claims) writer.Write(claim);
            writer.Write(Premium);
            writer.Write(Level);
            writer.Write(Experience);
        }
    }
}
