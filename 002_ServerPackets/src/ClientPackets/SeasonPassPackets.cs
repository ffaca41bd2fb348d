/*
 * Client requests about the season pass. RequestSeasonPassInfo has an empty body, so its frame is
 * only the six-byte header. SeasonPassClaim sends an Int32 level followed by a one-byte Boolean,
 * and reads them back in that order.
 */
using System.IO;

namespace ClientPackets
{
    /// <summary>
    /// Asks for the season pass: the server answers with SeasonPassData.
    /// </summary>
    public sealed class RequestSeasonPassInfo : Packet
    {
        public override short Index => (short)ClientPacketIds.RequestSeasonPassInfo;

        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }

    public sealed class SeasonPassClaim : Packet
    {
        public override short Index => (short)ClientPacketIds.SeasonPassClaim;

        public int Level;
        public bool Premium;

        protected override void ReadPacket(BinaryReader reader)
        {
            Level = reader.ReadInt32();
            // Reading must stop exactly here, because Packet.ReceivePacket throws if any body
            // bytes remain unread.
            Premium = reader.ReadBoolean();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Level);
            writer.Write(Premium);
        }
    }
}
