/*
 * Achievement and paragon requests from client to server. The packets with empty bodies are told
 * apart only by the ClientPacketIds value their Index returns, and SaveParagon leaves its byte
 * layout to ParagonRanks.
 */
using System.IO;

namespace ClientPackets
{
    public sealed class RequestAchievementInfos : Packet
    {
        public override short Index => (short)ClientPacketIds.RequestAchievementInfos;

        /// <summary>
        /// Both overrides are empty, so on the wire this packet is its id with nothing after it.
        /// </summary>
        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }

    public sealed class AchievementClaim : Packet
    {
        public override short Index => (short)ClientPacketIds.AchievementClaim;

        public int AchievementIndex;

        protected override void ReadPacket(BinaryReader reader)
        {
            // Four bytes naming the achievement to claim.
            AchievementIndex = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(AchievementIndex);
        }
    }

    public sealed class GetAchievementRanking : Packet
    {
        public override short Index => (short)ClientPacketIds.GetAchievementRanking;

        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }

    /// <summary>
    /// The whole set of mastery ranks the player wants, one per ParagonStat.
    /// </summary>
    public sealed class SaveParagon : Packet
    {
        public override short Index => (short)ClientPacketIds.SaveParagon;

        /// <summary>
        /// Starts as an empty ParagonRanks, so WritePacket finds a Ranks object even if no caller
        /// sets one.
        /// </summary>
        public ParagonRanks Ranks = new ParagonRanks();

        protected override void ReadPacket(BinaryReader reader)
        {
            // Reading builds a new ParagonRanks straight from the stream, so ParagonRanks' reader
            // and its Save method must agree on the layout.
            Ranks = new ParagonRanks(reader);
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            Ranks.Save(writer);
        }
    }

    public sealed class ResetParagonTab : Packet
    {
        public override short Index => (short)ClientPacketIds.ResetParagonTab;

        public ParagonTab Tab;

        protected override void ReadPacket(BinaryReader reader)
        {
            // The tab travels as one byte, so only ParagonTab values 0-255 survive the round trip.
            Tab = (ParagonTab)reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write((byte)Tab);
        }
    }
}
