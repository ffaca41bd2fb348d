/*
 * Card-reward and ranking requests from client to server. Each packet carries at most one number,
 * and its ClientPacketIds Index tells the server which ranking or reward is meant.
 */
using System.IO;

namespace ClientPackets
{
    /// <summary>
    /// Set is the card set's index, plus 10000 for its shiny reward.
    /// </summary>
    public sealed class CollectCardReward : Packet
    {
        public override short Index => (short)ClientPacketIds.CollectCardReward;

        /// <summary>
        /// For example, Set 3 asks for set 3's reward, and 10003 asks for that set's shiny reward.
        /// </summary>
        public int Set;

        protected override void ReadPacket(BinaryReader reader)
        {
            Set = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Set);
        }
    }

    /// <summary>
    /// RankIndex: 0 normal, 1 shiny, 2 total card points.
    /// </summary>
    public sealed class GetCardRanking : Packet
    {
        public override short Index => (short)ClientPacketIds.GetCardRanking;

        public byte RankIndex;

        protected override void ReadPacket(BinaryReader reader)
        {
            // A single byte. Nothing here rejects values outside 0 to 2.
            RankIndex = reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(RankIndex);
        }
    }

    public sealed class GetStatisticRanking : Packet
    {
        public override short Index => (short)ClientPacketIds.GetStatisticRanking;

        public StatisticsType Type;

        protected override void ReadPacket(BinaryReader reader)
        {
            // StatisticsType is narrowed to one byte on the wire.
            Type = (StatisticsType)reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write((byte)Type);
        }
    }

    /// <summary>
    /// Asks for the level ranking.
    /// </summary>
    public sealed class GetRanking : Packet
    {
        public override short Index => (short)ClientPacketIds.GetRanking;

        /// <summary>
        /// The body is empty; the id alone makes the request.
        /// </summary>
        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }
}
