/*
 * Serializes a server reply holding an accepted flag and a message, written as one Boolean byte
 * and then a length-prefixed string, with a null message sent as empty.
 */
using System.IO;

namespace ServerPackets
{
    public sealed class LFMApplicationResult : Packet
    {
        public override short Index => (short)ServerPacketIds.LFMApplicationResult;

        public bool Accepted;
        public string Message = "";

        protected override void ReadPacket(BinaryReader reader)
        {
            Accepted = reader.ReadBoolean();
            Message = reader.ReadString();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Accepted);
            writer.Write(Message ?? "");
        }
    }
}
